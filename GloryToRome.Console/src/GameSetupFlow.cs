/*
 * Runs the interactive console setup, asking in turn for version, player count, player names and
 * game mode, and packs the answers into a GameConfig. Prompts read from one shared reader, either
 * directly or through InputHandler, so answers are consumed in the order asked. ShowSetupResult is
 * a separate step, called once the game exists, that shows the pool and the starting player. A
 * closed input stream raises an exception instead of prompting again.
 */
using GloryToRome.Engine.Models;

namespace GloryToRome.Console;

public class GameSetupFlow
{
    private readonly TextReader _in;
    private readonly TextWriter _out;
    private readonly InputHandler _input;

    /// <summary>
    /// Null arguments fall back to the process console; passing readers and writers lets the flow
    /// run against scripted input.
    /// </summary>
    public GameSetupFlow(TextReader? input = null, TextWriter? output = null)
    {
        _in = input ?? System.Console.In;
        _out = output ?? System.Console.Out;
        _input = new InputHandler(_in, _out);
    }

    /// <summary>
    /// Runs the setup flow and returns a GameConfig.
    /// </summary>
    public GameConfig Run()
    {
        ShowWelcome();
        var version = PickVersion();
        var playerCount = PickPlayerCount();
        var playerNames = PickPlayerNames(playerCount);
        var gameMode = PickGameMode();
        // The fourth GameConfig argument is always false here, whatever was entered.
        return new GameConfig(version, playerNames, gameMode, false);
    }

    /// <summary>
    /// Shows the setup result: who's leading, the initial pool, and a
    /// "Press Enter" prompt. Call this after Game construction, before the
    /// game loop begins.
    /// </summary>
    public void ShowSetupResult(GameState game)
    {
        _out.WriteLine();
        _out.WriteLine("Starting player determined... dealing cards to Pool...");
        _out.WriteLine();

        // Alphabetical order display: all cards in pool except jacks
        var alphaNames = game.Pool
            .Where(c => !c.IsJack)
            .Select(c => c.Name.Value)
            .OrderBy(n => n.ToString(), StringComparer.Ordinal)
            .ToList();

        // When the pool is empty or holds only jacks, the alphabetical line is left out.
        if (alphaNames.Count > 0)
        {
            _out.WriteLine("Alphabetical order: " + string.Join(", ", alphaNames.Select(ConsoleColour.ForCard)));
        }

        _out.WriteLine("Starting player: " + ConsoleColour.Bold(game.Leader.Name));
        _out.WriteLine();

        // Blocks until the player presses Enter, so the setup output stays visible before play
        // starts.
        _input.PressEnter("Press Enter to begin!");
    }

    private void ShowWelcome()
    {
        _out.WriteLine();
        _out.WriteLine("  +============================================================+");
        _out.WriteLine("  |                                                            |");
        _out.WriteLine("  |          * * *   G L O R Y   T O   R O M E   * * *         |");
        _out.WriteLine("  |                                                            |");
        _out.WriteLine("  |      Lay foundations. Hire clients. Build your legacy.     |");
        _out.WriteLine("  |                                                            |");
        _out.WriteLine("  |                    --- S P Q R ---                         |");
        _out.WriteLine("  |                                                            |");
        _out.WriteLine("  +============================================================+");
        _out.WriteLine();
    }

    private GameVersion PickVersion()
    {
        return _input.ChooseOne("Choose version:", new List<(string, GameVersion)>
        {
            ("Republic (recommended for beginners)", GameVersion.Republic),
            ("Imperium (cut-throat variant)", GameVersion.Imperium),
        });
    }

    private int PickPlayerCount()
    {
        while (true)
        {
            _out.Write($"Number of players (2-5): ");
            // A closed input stream throws rather than repeating the prompt forever.
            var input = (_in.ReadLine() ?? throw new InvalidOperationException("Input stream exhausted before the player count was entered.")).Trim();
            // Only whole numbers from 2 to 5 are accepted; "6" or "two" print the hint and ask
            // again.
            if (int.TryParse(input, out int count) && count >= 2 && count <= 5)
                return count;
            _out.WriteLine("Please enter a number between 2 and 5.");
        }
    }

    private string[] PickPlayerNames(int count)
    {
        var names = new string[count];
        for (int i = 0; i < count; i++)
        {
            while (true)
            {
                _out.Write($"Player {i + 1} name: ");
                var name = (_in.ReadLine() ?? throw new InvalidOperationException("Input stream exhausted before a name was entered.")).Trim();
                // Trimming comes first, so a name of only spaces counts as empty.
                if (string.IsNullOrEmpty(name))
                {
                    _out.WriteLine("Name cannot be empty. Try again.");
                    continue;
                }
                // The new name is checked only against names already accepted, ignoring case, so
                // "Marcus" followed by "marcus" is refused.
                if (names.Take(i).Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
                {
                    _out.WriteLine($"Name '{name}' is already taken. Try again.");
                    continue;
                }
                names[i] = name;
                break;
            }
        }
        return names;
    }

    private bool PickGameMode()
    {
        // True selects the full game with building powers.
        return _input.ChooseOne("Game mode:", new List<(string, bool)>
        {
            ("Full game (with building powers)", true),
            ("Training game (no building powers)", false),
        });
    }

    private bool PickExpansion()
    {
        // The yes/no question goes through the shared InputHandler, reading from the same stream
        // as the other prompts.
        return _input.Confirm("Include unofficial expansion?");
    }
}
