/*
 * Shows an interactive help menu and three reference pages: a role guide, a building list built
 * from the card catalogue, and a rules summary. ShowHelp reads one choice per pass of its loop,
 * writes the chosen page, then waits for a line before the menu is redrawn. The page methods are
 * public and only write output, so they can be called without the menu. Every heading goes through
 * Centre with the shared Width. The optional game is used only to narrow the building list to its
 * version.
 */
using GloryToRome.Engine.Models;

namespace GloryToRome.Console;

/// <summary>
/// Interactive help menu. The menu loops until "0" is entered, and each page waits for Enter before
/// the menu is redrawn.
/// </summary>
public class HelpReference
{
    /// <summary>
    /// Only headings passed through Centre are padded to this width. Body lines are written as they
    /// are.
    /// </summary>
    private const int Width = 60;

    /// <summary>
    /// The game may be null, and only its Version is read, for option 2. The method returns only
    /// when "0" is entered. It throws InvalidOperationException if input ends at the menu prompt.
    /// </summary>
    public static void ShowHelp(TextReader input, TextWriter output, GameState? game = null)
    {
        while (true)
        {
            output.WriteLine();
            // Headings are centred within 60 columns. Centre measures characters rather than
            // display width, so box-drawing glyphs count as one character each.
            output.WriteLine(Centre("═══ HELP ═══"));
            output.WriteLine("  1. Role Guide");
            output.WriteLine("  2. Building Reference");
            output.WriteLine("  3. Game Rules Overview");
            output.WriteLine("  0. Return to game");
            output.Write("> ");

            // A closed stream throws rather than redrawing the menu forever.
            var choice = (input.ReadLine() ?? throw new InvalidOperationException("Input stream exhausted before a valid selection was made.")).Trim();
            // The choice is trimmed first, so " 2 " selects option 2. Any other text, including an
            // empty line, falls to the default branch.
            switch (choice)
            {
                case "1":
                    ShowRoleGuide(output);
                    PressEnter(input, output);
                    break;
                case "2":
                    // Without a game, no version is passed and cards from every version are
                    // listed.
                    ShowBuildingReference(output, game?.Version);
                    PressEnter(input, output);
                    break;
                case "3":
                    ShowGameRules(output);
                    PressEnter(input, output);
                    break;
                case "0":
                    return;
                // An invalid entry prints the hint without waiting for Enter, and the loop redraws
                // the menu straight away.
                default:
                    output.WriteLine("Enter 0, 1, 2 or 3.");
                    break;
            }
        }
    }

    public static void ShowRoleGuide(TextWriter output)
    {
        output.WriteLine();
        output.WriteLine(Centre("═══ ROLE GUIDE ═══"));
        output.WriteLine();

        // The role, material and VP for each entry are literal text. They are not read from
        // Material, GetValue or MaterialRoleMap, so a change to those engine values is not
        // reflected on this page.
        WriteRole(output, "PATRON", "Marble", 3, new[]
        {
            "Hire a client from the pool into your clientele.",
            "Each client performs its role action once per turn you lead/follow its role.",
            "Max clientele = your influence (completed building sites).",
        });

        WriteRole(output, "LABORER", "Rubble", 1, new[]
        {
            "Take a card from the pool into your stockpile.",
            "Stockpile provides materials for Craftsman and Architect builds.",
        });

        WriteRole(output, "CRAFTSMAN", "Wood", 1, new[]
        {
            "Lay a building foundation, or add a material from hand to a structure.",
            "Foundation: play a non-Jack card onto a matching in-town site.",
            "Material: add a matching card from hand to an incomplete building.",
            "Out-of-town foundations cost two consecutive Craftsman/Architect actions.",
        });

        WriteRole(output, "ARCHITECT", "Concrete", 2, new[]
        {
            "Like Craftsman, but takes materials from stockpile instead of hand.",
            "Can also lay foundations from hand using standard rules.",
        });

        WriteRole(output, "MERCHANT", "Brick", 2, new[]
        {
            "Move a card from stockpile to vault for end-game VP.",
            "Vault contents are secret until scoring.",
            "Max vault = your influence + bonuses.",
        });

        WriteRole(output, "LEGIONARY", "Stone", 3, new[]
        {
            "Reveal a card from hand to demand that material from neighbours.",
            "Neighbours surrender matching cards — hand first, then stockpile.",
            "Palisade: immune from hand. Wall: immune from stockpile.",
        });
    }

    /// <summary>
    /// Each material gets a heading with its role and VP, taken from the engine, followed by its
    /// cards. A material with no matching cards still prints its heading with nothing under it.
    /// </summary>
    public static void ShowBuildingReference(TextWriter output, GameVersion? version = null)
    {
        output.WriteLine();
        output.WriteLine(Centre("═══ BUILDING REFERENCE ═══"));

        // Enum.GetValues returns the values in the enum's numeric order, so headings follow that
        // order rather than VP order.
        foreach (var mat in Enum.GetValues<Material>())
        {
            var role = MaterialRoleMap.GetRole(mat);
            var vp = mat.GetValue();

            output.WriteLine();
            output.WriteLine($"  ── {mat} / {role} — {vp} VP ──");

            // When a version is given, a card is kept if it has no ExclusiveVersion or if its
            // ExclusiveVersion equals that version. For example, with Republic selected,
            // Imperium-only cards are dropped, while shared and Republic-only cards are listed.
            // When no version is given, every card of the material is kept.
            var cards = CardCatalogue.Cards.Values
                .Where(c => c.Material == mat &&
                            (!version.HasValue || c.ExclusiveVersion == null ||
                             c.ExclusiveVersion == version))
                .OrderBy(c => c.Name.ToString());

            foreach (var card in cards)
            {
                // Version-exclusive cards are marked so that a full listing shows which cards
                // belong to which version.
                var versionMark = card.ExclusiveVersion != null ? $" [{card.ExclusiveVersion} only]" : "";
                // The mark is also shown in a version-filtered listing, where it can only name the
                // selected version.
                output.WriteLine($"     {card.Name}{versionMark}");
                output.WriteLine($"         {card.FunctionDescription}");
            }
        }
    }

    /// <summary>
    /// All of this text is fixed and is printed whatever the current game's version. Differences
    /// between versions are spelled out in the lines themselves.
    /// </summary>
    public static void ShowGameRules(TextWriter output)
    {
        output.WriteLine();
        output.WriteLine(Centre("═══ GAME RULES ═══"));
        output.WriteLine();

        output.WriteLine("  TURN STRUCTURE");
        output.WriteLine("    1. Leader — Lead a role (play a card) or Think (draw cards).");
        output.WriteLine("    2. Followers — Each player follows (matching card) or thinks.");
        output.WriteLine("    3. Actions — Each player who played a card performs the led role.");
        output.WriteLine("       Clientele also act (one action per matching client).");
        output.WriteLine("    4. Cleanup — Camp cards resolve (Sewer etc.) then return to hand.");
        output.WriteLine();

        output.WriteLine("  INFLUENCE & STATS");
        output.WriteLine("    • Influence = number of completed building sites.");
        output.WriteLine("    • Hand refill size = 5 + bonuses (Shrine +2, Temple +4).");
        output.WriteLine("    • Max clientele = influence + bonuses (Insula +2, Aqueduct ×2).");
        output.WriteLine("    • Max vault = influence + bonuses (Market +2).");
        output.WriteLine();

        output.WriteLine("  JACKS & PETITIONS");
        output.WriteLine("    • A Jack can lead or follow as any role.");
        output.WriteLine("    • Petition: play 3 same-role cards (2 in Republic) to act as a Jack.");
        output.WriteLine();

        output.WriteLine("  BUILDINGS");
        output.WriteLine("    • Lay Foundation: place a card on a matching site to start a building.");
        output.WriteLine("    • Add Material: add a matching card to progress a building.");
        output.WriteLine("    • Complete: when materials added = site value (1, 2, or 3).");
        output.WriteLine("    • In-town sites: free. Out-of-town: costs one extra action.");
        output.WriteLine();

        output.WriteLine("  WINNING");
        output.WriteLine("    • Normal end: deck exhausted OR all in-town sites of one material taken.");
        output.WriteLine("    • Score: influence + vault VP (by material) + building VP bonuses.");
        output.WriteLine("    • Catacomb: game ends immediately on completion; score normally.");
        output.WriteLine("    • Forum (Imperium): instant win with one client of each role.");
        output.WriteLine("    • Forum Romanum (Republic): one client of each role AND one material");
        output.WriteLine("      of each type in stockpile.");
    }

    /// <summary>
    /// Each description line gets an indented bullet, and a blank line follows the block so the
    /// roles are visually separated.
    /// </summary>
    private static void WriteRole(TextWriter output, string name, string material, int vp, params string[] lines)
    {
        output.WriteLine($" {name}  ({material}, {vp} VP per card)");
        foreach (var line in lines)
            output.WriteLine($"    • {line}");
        output.WriteLine();
    }

    /// <summary>
    /// The text of the line read is ignored. At end of stream ReadLine returns null and this
    /// returns without throwing, so the menu's next read is the one that throws.
    /// </summary>
    private static void PressEnter(TextReader input, TextWriter output)
    {
        output.Write("(Press Enter to return to help menu) ");
        input.ReadLine();
    }

    private static string Centre(string text)
    {
        // Left padding puts the text in the middle and right padding fills to Width. For example,
        // a 12-character title gets (60+12)/2 = 36, so 24 leading spaces, then is padded out to
        // 60. Text longer than 60 is left unchanged.
        return text.PadLeft((Width + text.Length) / 2).PadRight(Width);
    }
}
