/*
 * Draws a text-mode game screen from a per-player view. RenderPublicState prints a header box, the
 * shared pool, deck and site counts, a panel for each opponent and the tail of the action log.
 * RenderPlayerView prints the viewer's own detailed status panel. Both accept either a GameState,
 * turned into view data by PlayerViewFactory.Build, or prebuilt PlayerViewData. Panel lines are
 * collected first and only sized when flushed, and every width is measured with
 * ConsoleColour.VisibleLength rather than raw string length, so styled labels still line up inside
 * the box borders.
 */
using System.Text;
using GloryToRome.Engine.Models;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Console;

public static class GameRenderer
{
    /// <summary>
    /// Used both as the narrowest panel interior and as the wrap width for AddWrapped, so a wrapped
    /// list never runs past the minimum panel width even when another line widens the panel.
    /// </summary>
    private const int MinPanelInnerWidth = 52;
    private const int MinHeaderInnerWidth = 54;
    /// <summary>
    /// How many of the newest log events RenderRecentLog shows.
    /// </summary>
    private const int RecentLogCount = 8;
    /// <summary>
    /// Baseline hand size; RenderPlayerView only prints the refill line when a player's refill
    /// differs from this.
    /// </summary>
    private const int BaseHandRefillSize = 5;

    /// <summary>
    /// Always builds the view with TurnPhase.LeaderDecision whatever the real phase is; the public
    /// layout below never reads view.Phase.
    /// </summary>
    public static void RenderPublicState(GameState game, int viewingPlayerIndex, TextWriter output)
        => RenderPublicState(PlayerViewFactory.Build(game, viewingPlayerIndex, TurnPhase.LeaderDecision),
            game.ActionLog.Events, output);

    /// <summary>
    /// Order is header, central area, opponents, then log, with blank lines between sections that
    /// are present. The viewer's own panel is not drawn here; RenderPlayerView does that.
    /// </summary>
    public static void RenderPublicState(PlayerViewData view, IReadOnlyList<LogEvent> log, TextWriter output)
    {
        RenderHeader(view, output);
        output.WriteLine();
        RenderCentral(view, output);

        var opponents = view.Players.Where(p => p.PlayerIndex != view.ViewerIndex).ToList();
        if (opponents.Count > 0)
        {
            output.WriteLine();
            foreach (var opponent in opponents)
                RenderPlayerPanel(opponent, output);
        }

        if (log.Count > 0)
        {
            output.WriteLine();
            RenderRecentLog(log, output);
        }
    }

    private static void RenderRecentLog(IReadOnlyList<LogEvent> log, TextWriter output)
    {
        output.WriteLine("Recent Actions:");
        // Keeps only the tail: with 12 events it skips 4 and prints the last 8, and with 3 events
        // Math.Max clamps the skip to 0.
        foreach (var item in log.Skip(Math.Max(0, log.Count - RecentLogCount)))
            output.WriteLine($"     {LogEventFormatter.Format(item)}");
    }

    private static void RenderHeader(PlayerViewData view, TextWriter output)
    {
        var edition = view.Version == GameVersion.Republic
            ? "Republic Edition" : "Imperium Edition";
        var line1 = $"GLORY TO ROME {ConsoleColour.Dash} {edition}    Turn: {view.TurnNumber}";
        var leader = view.Players[view.LeaderIndex];
        // LedRole is nullable; when no role has been led the header shows a dash instead.
        var leaderRoleColoured = view.LedRole is { } role
            ? ConsoleColour.ForRole(role, role.ToString()) : ConsoleColour.Dash;
        var line2 = $"Leader: {ConsoleColour.Bold(leader.Name)}     Role: {leaderRoleColoured}";

        // The box is at least 54 columns inside and widens to the longer of the two lines. The bar
        // is two wider to cover the single space written on each side of the content.
        var width = MeasureWidth(MinHeaderInnerWidth, line1, line2);
        var horizontalBar = ConsoleColour.Repeat(ConsoleColour.BoxH, width + 2);
        output.WriteLine($"{ConsoleColour.BoxTL}{horizontalBar}{ConsoleColour.BoxTR}");
        output.WriteLine($"{ConsoleColour.BoxV} {PadOrTruncate(line1, width)} {ConsoleColour.BoxV}");
        output.WriteLine($"{ConsoleColour.BoxV} {PadOrTruncate(line2, width)} {ConsoleColour.BoxV}");
        output.WriteLine($"{ConsoleColour.BoxBL}{horizontalBar}{ConsoleColour.BoxBR}");
    }

    private static void RenderCentral(PlayerViewData view, TextWriter output)
    {
        output.WriteLine(FormatPool(view.Pool));
        output.WriteLine($"Deck: {view.DeckCount} remaining    Jacks: {view.JackCount} available");
        output.WriteLine("Sites Available (in-town / out-of-town):");
        output.WriteLine(FormatSites(view.Sites));
    }

    /// <summary>
    /// Jacks are shown first as one total, then the other cards are grouped by their role and
    /// material pair. Groups sort by the role name, then the material name, as strings, so the
    /// order is alphabetical rather than enum order. For example, three cards sharing a role and
    /// material print as "Role(Material) × 3".
    /// </summary>
    private static string FormatPool(IReadOnlyList<CardView> pool)
    {
        if (pool.Count == 0)
            return "Pool: (empty)";

        var jacks = pool.Where(c => c.IsJack).ToList();
        // Relies on every non-Jack card carrying a Name; Value is read without a check.
        var standardGroups = pool.Where(c => !c.IsJack)
            .GroupBy(c => (Role: c.Name.Value.GetRole(), Material: c.Name.Value.GetMaterial()))
            .OrderBy(g => g.Key.Role.ToString())
            .ThenBy(g => g.Key.Material.ToString())
            .ToList();

        var groups = new List<string>();
        if (jacks.Count > 0)
            groups.Add($"{ConsoleColour.Jack("Jack")} {ConsoleColour.Times} {jacks.Count}");

        foreach (var group in standardGroups)
        {
            var (role, material) = group.Key;
            var roleLabel = ConsoleColour.ForRole(role, $"{role}({material})");
            groups.Add($"{roleLabel} {ConsoleColour.Times} {group.Count()}");
        }

        return "Pool: " + string.Join(", ", groups);
    }

    private static string FormatSites(IReadOnlyList<SiteCountsView> sites)
    {
        var parts = sites.Select(s =>
        {
            // SiteCount receives the number as well as its text, so the styling can depend on how
            // many sites remain.
            var inTownDisplay = ConsoleColour.SiteCount(s.InTown, s.InTown.ToString());
            var outOfTownDisplay = ConsoleColour.SiteCount(s.OutOfTown, s.OutOfTown.ToString());
            return $"{ConsoleColour.ForMaterial(s.Material, s.Material.ToString())}: {inTownDisplay} / {outOfTownDisplay}";
        });

        return "  " + string.Join("    ", parts);
    }
        
    /// <summary>
    /// Pads the name to 14 columns so the bracketed details line up; a longer name gets no padding
    /// because of the Math.Max. The Jack padding is measured on the styled label, while the card
    /// padding is measured on the plain name before colouring.
    /// </summary>
    private static string FormatHandCard(int number, CardView card)
    {
        if (card.IsJack)
        {
            var jackLabel = ConsoleColour.Jack("Jack");
            var jackPadding = new string(' ', Math.Max(0, 14 - ConsoleColour.VisibleLength(jackLabel)));
            return $"   {number}. {jackLabel}{jackPadding} [wildcard]";
        }

        CardData cardData = card.Name.Value.ToCardData();
        var cardName = card.Name.Value.ToString();
        var nameColoured = ConsoleColour.ForMaterial(cardData.Material, cardName);
        var padding = new string(' ', Math.Max(0, 14 - cardName.Length));
        var materialColoured = ConsoleColour.ForMaterial(cardData.Material, cardData.Material.ToString());
        var roleColoured = ConsoleColour.ForRole(cardData.Role, cardData.Role.ToString());
        return $"   {number}. {nameColoured}{padding} [{materialColoured} / {roleColoured}]    Value: {cardData.Value}";
    }

    /// <summary>
    /// Opponents show only counts for hand and vault, client roles, stockpile materials and a
    /// compact structure list, with a dash for any empty list.
    /// </summary>
    private static void RenderPlayerPanel(PlayerPublicView player, TextWriter output)
    {
        var panel = new PanelBuilder(ConsoleColour.Bold(player.Name));
        panel.Add($"Influence: {player.Influence}   Hand: {player.HandCount} cards     Vault: {player.VaultCount} cards");

        var clientele = player.Clientele.Count > 0
            ? string.Join(", ", player.Clientele.Select(c => c.IsJack
                ? ConsoleColour.Jack("Jack")
                : ConsoleColour.ForRole(c.Name.Value.GetRole(), c.Name.Value.GetRole().ToString())))
            : ConsoleColour.Dash;
        panel.AddWrapped("Clients: ", clientele);

        var stockpile = player.Stockpile.Count > 0
            ? string.Join(", ", player.Stockpile.Select(c
                => ConsoleColour.ForMaterial(c.Name.Value.GetMaterial(), c.Name.Value.GetMaterial().ToString())))
            : ConsoleColour.Dash;
        panel.AddWrapped("Stockpile: ", stockpile);

        var structureEntries = player.Structures.Select(FormatStructure).ToList();
        var structures = structureEntries.Count > 0 ? string.Join(", ", structureEntries) : ConsoleColour.Dash;
        panel.AddWrapped("Buildings: ", structures);

        // Only influence sites with an AcquisitionNote are listed, each on its own line below the
        // buildings.
        foreach (var site in player.InfluenceSites.Where(s => s.AcquisitionNote != null))
            panel.Add(FormatCompensationSite(site));

        panel.Flush(output);
        // Blank line separates this panel from the next one.
        output.WriteLine();
    }
    
    public static void RenderPlayerView(GameState game, PlayerState player, TurnPhase phase, TextWriter output)
        => RenderPlayerView(PlayerViewFactory.Build(game, player.PlayerIndex, phase), output);

    public static void RenderPlayerView(PlayerViewData view, TextWriter output)
    {
        var player          = view.Players[view.ViewerIndex];
        var maxClienteleSize    = player.MaxClientele;
        var maxVaultSize        = player.MaxVault;
        var handRefillSize = player.HandRefillSize;
        // The phase appears in the panel title. In the action phase the led role is named when
        // known, and any other phase adds nothing.
        var phaseTag = view.Phase switch
        {
            TurnPhase.LeaderDecision => " " + ConsoleColour.Dash + " Leader Decision",
            TurnPhase.FollowPhase    => " " + ConsoleColour.Dash + " Follow or Think",
            TurnPhase.ActionPhase    => view.LedRole is { } role
                ? $" {ConsoleColour.Dash} {role} Action" : " " + ConsoleColour.Dash + " Action Phase",
            _ => ""
        };
        var panel = new PanelBuilder("YOUR STATUS (" + ConsoleColour.Bold(player.Name) + ")" + phaseTag);

        // Shows how far the limit exceeds influence. With influence 3 and a client limit of 5 this
        // reads "5 (+2)"; when they are equal only the limit is shown.
        var effectiveMaxClients = maxClienteleSize != player.Influence
            ? $"{maxClienteleSize} (+{maxClienteleSize - player.Influence})"
            : $"{maxClienteleSize}";
        var effectiveMaxVault = maxVaultSize != player.Influence
            ? $"{maxVaultSize} (+{maxVaultSize - player.Influence})"
            : $"{maxVaultSize}";
        panel.Add($"Influence: {player.Influence}   Max Clients: {effectiveMaxClients}   Max Vault: {effectiveMaxVault}");
        // For example, a refill size of 7 prints "Hand refill: 7 cards (+2)".
        if (handRefillSize != BaseHandRefillSize)
            panel.Add($"Hand refill: {handRefillSize} cards (+{handRefillSize - BaseHandRefillSize})");

        // Empty lines become blank rows inside the panel, separating the limits, hand and holdings
        // sections.
        panel.Add("");

        if (view.Hand.Count == 0)
            panel.Add("Hand (0 cards): (empty)");
        else
        {
            panel.Add($"Hand ({view.Hand.Count} cards):");
            // Cards are numbered from 1 in the order of view.Hand.
            for (var i = 0; i < view.Hand.Count; i++)
                panel.Add(FormatHandCard(i + 1, view.Hand[i]));
        }

        panel.Add("");
        
        var clientele = player.Clientele.Count > 0
            ? string.Join(", ", player.Clientele.Select(c => c.IsJack
                ? ConsoleColour.Jack("Jack")
                : ConsoleColour.ForRole(c.Name.Value.GetRole(), c.Name.Value.GetRole().ToString())))
            : "(none)";
        // The label carries the current count against the limit, for example "Clients (2/5): ",
        // and continuation lines indent to that label's width.
        panel.AddWrapped($"Clients ({player.Clientele.Count}/{maxClienteleSize}): ", clientele);

        var stockpile = player.Stockpile.Count > 0
            ? string.Join(", ", player.Stockpile.Select(c
                => ConsoleColour.ForMaterial(c.Name.Value.GetMaterial(), c.Name.Value.GetMaterial().ToString())))
            : "(empty)";
        panel.AddWrapped("Stockpile: ", stockpile);

        panel.Add($"Vault ({player.VaultCount}/{maxVaultSize} cards)");
        
        // The vault is shown only as a count; the materials of the cards just added are the only
        // vault contents listed.
        if (player.JustVaulted.Count > 0)
        {
            var vaulted = string.Join(", ", player.JustVaulted.Select(c
                => ConsoleColour.ForMaterial(c.Name.Value.GetMaterial(), c.Name.Value.GetMaterial().ToString())));
            panel.Add("    Just added: " + vaulted);
        }

        if (player.Structures.Count == 0)
            panel.Add("Structures: (none)");
        else
        {
            panel.Add("Structures:");
            foreach (var s in player.Structures)
                panel.Add(FormatStructureDetailed(s));
        }
        
        foreach (var site in player.InfluenceSites.Where(s => s.AcquisitionNote != null))
            panel.Add(FormatCompensationSite(site));
        panel.Flush(output);
        output.WriteLine();
    }

    // ── Formatting helpers ────────────────────────────────────────────────────

    private static string PadOrTruncate(string content, int innerWidth)
    {
        // Returns exactly innerWidth visible columns, padding with spaces or cutting through
        // ConsoleColour.TruncateVisible. Widths here come from MeasureWidth over the same lines,
        // so padding is the usual path.
        var visibleLength = ConsoleColour.VisibleLength(content);
        if (visibleLength <= innerWidth)
            return content + new string(' ', innerWidth - visibleLength);
        return ConsoleColour.TruncateVisible(content, innerWidth);
    }

    private static int MeasureWidth(int minWidth, params string[] lines) => MeasureWidth(minWidth, lines.AsEnumerable());

    /// <summary>
    /// The result is the larger of minWidth and the widest visible line; an empty list gives
    /// minWidth.
    /// </summary>
    private static int MeasureWidth(int minWidth, IEnumerable<string> lines)
    {
        var width = minWidth;
        foreach (var line in lines)
            width = Math.Max(width, ConsoleColour.VisibleLength(line));
        return width;
    }

    /// <summary>
    /// Splits the list on ", " and packs the items greedily into lines of at most width visible
    /// columns. Continuation lines start with spaces as wide as the prefix, so items align under
    /// the first one. The first item is always placed, and an item wider than the limit still takes
    /// a line of its own. For example, with prefix "Clients: " (9 wide) and width 52, a new line
    /// starts once the current length plus 2 plus the next item exceeds 52.
    /// </summary>
    private static List<string> WrapItems(string prefix, string content, int width)
    {
        var parts = content.Split(", ", StringSplitOptions.None);
        var continuationIndent = new string(' ', ConsoleColour.VisibleLength(prefix));
        var wrapped = new List<string>();
        var current = new StringBuilder(prefix);
        var isFirst = true;

        foreach (var part in parts)
        {
            var separator = isFirst ? "" : ", ";
            // The separator is plain text, so its raw Length equals its visible width.
            if (!isFirst && ConsoleColour.VisibleLength(current.ToString()) + separator.Length + ConsoleColour.VisibleLength(part) > width)
            {
                wrapped.Add(current.ToString());
                current.Clear();
                current.Append(continuationIndent);
                current.Append(part);
                isFirst = false;
            }
            else
            {
                current.Append(separator);
                current.Append(part);
                isFirst = false;
            }
        }

        // Adds the last line still being built; with a prefix present this always yields at least
        // one line.
        if (current.Length > 0)
            wrapped.Add(current.ToString());
        return wrapped;
    }

    /// <summary>
    /// Compact form for opponent panels. An unfinished building with 2 of 3 materials shows two
    /// full marks, one empty mark and "2/3".
    /// </summary>
    private static string FormatStructure(StructureView s)
    {
        var acquisitionNote = s.AcquisitionNote != null ? "  " + ConsoleColour.Dash + " " + s.AcquisitionNote : "";

        if (s.IsComplete)
            return $"{s.Name} {ConsoleColour.Check}{acquisitionNote}";

        var site = ConsoleColour.ForMaterial(s.SiteMaterial, s.SiteMaterial.ToString());
        var full = ConsoleColour.Repeat(ConsoleColour.ProgFull, s.Materials.Count);
        var empty = ConsoleColour.Repeat(ConsoleColour.ProgEmpty, s.SiteValue - s.Materials.Count);
        return $"{s.Name} [{site} {full}{empty}] {s.Materials.Count}/{s.SiteValue}";
    }

    /// <summary>
    /// Detailed form for the viewer: finished buildings add the card's material and function
    /// description, and unfinished ones repeat which material they need.
    /// </summary>
    private static string FormatStructureDetailed(StructureView s)
    {
        var acquisitionNote = s.AcquisitionNote != null ? "  " + ConsoleColour.Dash + " " + s.AcquisitionNote : "";

        if (s.IsComplete)
        {
            var data = s.Name.ToCardData();
            var mat = ConsoleColour.ForMaterial(data.Material, data.Material.ToString());
            return $"   {s.Name} {ConsoleColour.Check} ({mat}, {data.FunctionDescription}){acquisitionNote}";
        }

        var materialType = ConsoleColour.ForMaterial(s.SiteMaterial, s.SiteMaterial.ToString());
        var full = ConsoleColour.Repeat(ConsoleColour.ProgFull, s.Materials.Count);
        var empty = ConsoleColour.Repeat(ConsoleColour.ProgEmpty, s.SiteValue - s.Materials.Count);
        return $"   {s.Name} [{materialType} {full}{empty}] {s.Materials.Count}/{s.SiteValue} {ConsoleColour.Dash} needs {materialType}";
    }

    private static string FormatCompensationSite(SiteView s)
    {
        // Falls back to a backslash when Unicode box characters are off.
        var corner = ConsoleColour.UnicodeEnabled ? "\u2514" : "\\";
        var label = ConsoleColour.ForMaterial(s.Material, $"{s.Material} site");
        return $"    {corner} {label} {ConsoleColour.Dash} {s.AcquisitionNote}";
    }

    /// <summary>
    /// Collects panel lines and decides the width only in Flush, so every Add and AddWrapped call
    /// must come before Flush. Wrapped lines use the fixed MinPanelInnerWidth even if the panel
    /// ends up wider.
    /// </summary>
    private sealed class PanelBuilder(string label)
    {
        private readonly string _label        = label;
        private readonly List<string> _lines = [];

        public void Add(string content) => _lines.Add(content);

        public void AddWrapped(string prefix, string content)
            => _lines.AddRange(WrapItems(prefix, content, MinPanelInnerWidth));

        public void Flush(TextWriter output)
        {
            var titleLine = $"{ConsoleColour.PanelH} {_label} ";
            // The extra line of spaces, one shorter than the title, makes the interior wide enough
            // for the title. With a title 60 columns wide the pseudo-line is 59, so innerWidth is
            // at least 59 and borderWidth at least 61.
            var innerWidth = MeasureWidth(
                MinPanelInnerWidth,
                _lines.Append(new string(' ', ConsoleColour.VisibleLength(titleLine) - 1)));

            var borderWidth = innerWidth + 2;
            // Fills the rest of the top border after the title; in the example above this leaves
            // at least one bar character before the corner.
            var topPadding = Math.Max(0, borderWidth - ConsoleColour.VisibleLength(titleLine));

            output.WriteLine($"{ConsoleColour.PanelTL}{titleLine}{ConsoleColour.Repeat(ConsoleColour.PanelH, topPadding)}{ConsoleColour.PanelTR}");
            foreach (var line in _lines)
                output.WriteLine($"{ConsoleColour.PanelV} {PadOrTruncate(line, innerWidth)} {ConsoleColour.PanelV}");
            // The bottom bar is borderWidth long, matching the title plus its padding on the top
            // edge.
            output.WriteLine($"{ConsoleColour.PanelBL}{ConsoleColour.Repeat(ConsoleColour.PanelH, borderWidth)}{ConsoleColour.PanelBR}");
        }
    }
}
