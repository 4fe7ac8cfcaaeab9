using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using GloryToRome.Engine.Models;

namespace GloryToRome.Console
{
    /// <summary>
    /// Console implementation of the UI abstraction.  All console output for
    /// game events goes through a method on this class.
    /// </summary>
    public class ScreenManager : IScreenManager
    {
        private const int BannerWidth = 70;

        /// <summary>
        /// When false, skips turn summary screens and "Continue to next turn" prompts
        /// (used for headless bot runs). Board state is unchanged.
        /// </summary>
        public bool ShowTurnSummaries { get; set; } = true;

        private readonly TextWriter _out;
        private readonly TextReader _in;
        private readonly bool _ownsConsole;

        /// <summary>
        /// Creates a <see cref="ScreenManager"/>.
        /// </summary>
        /// <param name="output">Text output stream for rendering. Defaults to <c>Console.Out</c>.</param>
        /// <param name="input">Text input stream for prompts. Defaults to <c>Console.In</c>.</param>
        public ScreenManager(TextWriter? output = null, TextReader? input = null)
        {
            // Only a writer left to the default counts as the real console; with an injected
            // writer, clearing does nothing, so test output is never cleared.
            _ownsConsole = output == null;
            _out = output ?? System.Console.Out;
            _in  = input  ?? System.Console.In;
        }

        /// <summary>
        /// When true skips handoff screens entirely and renders all views
        /// simultaneously.
        /// </summary>
        public bool TrustMode { get; set; } = false;

        // ------------------------------------------------------------------
        // IScreenManager implementation
        // ------------------------------------------------------------------

        public void Clear() => ClearScreen();

        private void ClearScreen()
        {
            // System.Console.Clear is only called for the real console, because it acts on the
            // terminal whatever writer is in use.
            if (_ownsConsole)
                System.Console.Clear();
        }

        /// <summary>
        /// Clears the screen and prompts the next player to take over the terminal.
        /// In <see cref="TrustMode"/> this is a no-op.
        /// </summary>
        /// <param name="playerName">Name of the player who should pass the device to.</param>
        /// <param name="log">The current game's action log, accessible via <c>[L]</c>.</param>
        public void PlayerHandoff(string playerName, ActionLog log)
        {
            if (TrustMode) return;

            ClearScreen();
            string divider = ConsoleColour.Repeat(ConsoleColour.BoxH, BannerWidth);
            _out.WriteLine(divider);
            _out.WriteLine($"Pass to: {ConsoleColour.Bold(playerName.ToUpper())}");
            _out.WriteLine(divider);

            while (true)
            {
                _out.WriteLine("Press Enter to continue, or L to view action log: ");
                // A blank line, including end of input, ends the handoff; any input other than L
                // just prompts again.
                string raw = (_in.ReadLine() ?? "").Trim().ToUpperInvariant();
                if (raw.Length == 0) break;
                if (raw == "L")
                    ShowFullLog(log);
            }
        }

        private void ShowFullLog(ActionLog log)
        {
            ClearScreen();
            string topDiv = ConsoleColour.Repeat(ConsoleColour.BoxH, 14) + " ACTION LOG " + ConsoleColour.Repeat(ConsoleColour.BoxH, 14);
            _out.WriteLine(topDiv);
            _out.WriteLine();
            if (log.Events.Count == 0)
                _out.WriteLine("     (No actions logged yet)");
            else
                foreach (LogEvent ev in log.Events)
                    _out.WriteLine($"    {LogEventFormatter.Format(ev)}");
            _out.WriteLine();
            _out.Write("Press Enter to return...");
            // Input is read only to pause, so whatever is typed is thrown away.
            _in.ReadLine();
            ClearScreen();
        }

        /// <summary>
        /// Renders the full player view: the public state, then the active
        /// player's private view.
        /// </summary>
        /// <param name="game">Current game snapshot.</param>
        /// <param name="player">The active player whose private information is shown.</param>
        /// <param name="phase">Current turn phase (affects which actions are listed).</param>
        public void ShowPlayerView(GameState game, PlayerState player, TurnPhase phase)
        {
            GameRenderer.RenderPublicState(game, player.PlayerIndex, _out);
            GameRenderer.RenderPlayerView(game, player, phase, _out);
        }

        /// <summary>
        /// Renders the final game-over screen with per-player scores.
        /// </summary>
        /// <param name="result">Game-over details from the engine.</param>
        /// <param name="game">Final game state used to build the score table.</param>
        public void ShowGameResult(GameResult result, GameState game)
        {
            GameResultRenderer.Render(result, game, _out);
        }

        /// <summary>
        /// Shows what Rome demanded and how each player responded.  Skipped in
        /// <see cref="TrustMode"/>.  Prompts the human to continue before returning.
        /// </summary>
        /// <param name="resolution">The six-stage resolution from the engine.</param>
        /// <param name="attacker">The player who triggered the Legionary.</param>
        /// <param name="allPlayers">Full player list (used to display hand counts).</param>
        public void ShowLegionaryResolution(
            LegionaryResolution resolution,
            PlayerState attacker,
            IReadOnlyList<PlayerState> allPlayers)
        {
            if (TrustMode) return;

            ClearScreen();
            RenderLegionaryResolutionBody(resolution, attacker.Name, _out);

            // Allow the active player to check hand counts.
            while (true)
            {
                _out.Write("Press Enter to continue, or C to ask a player's hand count: ");
                string raw = (_in.ReadLine() ?? "").Trim().ToUpperInvariant();
                if (raw.Length == 0) break;
                // Input that is not C, or a player number that cannot be parsed or is out of
                // range, silently goes back to the prompt.
                if (raw != "C") continue;

                for (int i = 0; i < allPlayers.Count; i++)
                    _out.WriteLine($" {i + 1}. {allPlayers[i].Name}");

                _out.Write("Choose a player (number): ");
                if (!int.TryParse(_in.ReadLine(), out int pick)) continue;
                if (pick < 1 || pick > allPlayers.Count) continue;

                // The prompt shows numbers starting at 1, so the pick is shifted back to a
                // zero-based index.
                int count = allPlayers[pick - 1].Hand.Count;
                _out.WriteLine($"{allPlayers[pick - 1].Name} has {count} card(s) in hand.");
            }
        }

        /// <summary>
        /// Writes the body of a Legionary resolution to any <see cref="TextWriter"/>.
        /// Also callable from headless tests to verify material names appear in output.
        /// </summary>
        /// <param name="resolution">The resolution payload.</param>
        /// <param name="attackerName">The attacker (used when all-player targeting).</param>
        /// <param name="output">Target writer.</param>
        public static void RenderLegionaryResolutionBody(
            LegionaryResolution resolution,
            string attackerName,
            TextWriter output)
        {
            // Demand header
            var demandText = resolution.Demands
                .GroupBy(m => m)
                .Select(g => g.Count() == 1 ? ConsoleColour.ForMaterial(g.Key, g.Key.ToString()) : $"{ConsoleColour.ForMaterial(g.Key, g.Key.ToString())} {ConsoleColour.Times} {g.Count()}");
            // Repeated demands are grouped; for example, Brick, Brick, Wood prints Brick × 2,
            // Wood, and a single demand has no count.
            string demandLine = $" ROME DEMANDS: {string.Join(", ", demandText)} ";
            // The visible length leaves out colour codes, so they do not affect centring; Math.Max
            // stops the padding going negative when the line is wider than the banner.
            int pad = Math.Max(0, (BannerWidth - ConsoleColour.VisibleLength(demandLine)) / 2);
            // The same divider goes on both sides, so an odd remainder makes the line one
            // character short of BannerWidth.
            string divider = ConsoleColour.Repeat(ConsoleColour.BoxH, pad);
            output.WriteLine($"{divider}{demandLine}{divider}");
            output.WriteLine();

            // The trailing newline inside Bold adds a blank line after the Bridge notice.
            if (resolution.TargetAllOpponents)
                output.WriteLine(ConsoleColour.Bold($"[Bridge] {attackerName} demands from ALL opponents!\n"));

            // Pool results
            foreach (PoolLegionaryResult pr in resolution.PoolResults)
            {
                string name = ConsoleColour.ForMaterial(pr.Material, pr.Material.ToString());
                if (pr.Taken)
                    output.WriteLine($"{attackerName} takes {name} from the Pool.");
                else
                    output.WriteLine($"No {name} in the Pool.");
            }

            output.WriteLine();

            // Neighbor results
            foreach (NeighborLegionaryResult nr in resolution.NeighborResults)
            {
                if (nr.Protected)
                {
                    // Protection from an unnamed source prints with no suffix.
                    string protectionSuffix = nr.ProtectedBy != null ? " by " + nr.ProtectedBy : "";
                    output.WriteLine($"{nr.PlayerName} is protected{protectionSuffix} - no cards surrendered.");
                    continue;
                }

                // A neighbour who is not protected but surrenders nothing gets the standard
                // refusal line.
                if (nr.HandSurrendered.Count == 0 && nr.StockpileSurrendered.Count == 0)
                {
                    output.WriteLine($"{nr.PlayerName}: \"Glory to Rome!\" (no matching card to give)");
                    continue;
                }

                var parts = new List<string>();
                foreach (Material m in nr.HandSurrendered)
                    parts.Add(ConsoleColour.ForMaterial(m, m.ToString()));
                foreach (Material m in nr.StockpileSurrendered)
                    parts.Add(ConsoleColour.ForMaterial(m, m.ToString()) + " (from stockpile)");

                output.WriteLine($"{nr.PlayerName} surrenders: {string.Join(", ", parts)}");
            }

            output.WriteLine();
        }

        /// <summary>
        /// Displays the end-of-turn summary screen.
        /// </summary>
        /// <param name="data">
        /// The turn summary data, including the action log and pool/deck state.
        /// </param>
        public void ShowTurnSummary(TurnSummaryData data)
        {
            // Turning summaries off also removes the pause on Enter, so headless runs never block
            // reading input.
            if (!ShowTurnSummaries) return;

            ClearScreen();
            RenderTurnSummaryBody(data, _out);
            _out.WriteLine("Press Enter to continue to next turn...");
            _in.ReadLine();
        }

        /// <summary>
        /// Writes the end-of-turn summary body to any <see cref="TextWriter"/>.
        /// Also used by headless tests that need to verify material names appear in output.
        /// </summary>
        /// <param name="data">Turn summary data (same payload as <see cref="ShowTurnSummary"/>).</param>
        /// <param name="output">Target writer (console or test capture).</param>
        public static void RenderTurnSummaryBody(TurnSummaryData data, TextWriter output)
        {
            string divider = ConsoleColour.Repeat(ConsoleColour.BoxH, BannerWidth);

            output.WriteLine(divider);
            output.WriteLine($"END OF TURN {data.TurnNumber} SUMMARY");
            output.WriteLine(divider);

            if (data.LedRole.HasValue)
                output.WriteLine($"Role: {data.LedRole} (led by {data.LeaderName})");
            else
                output.WriteLine($"{data.LeaderName} chose to Think");
            output.WriteLine();

            foreach (LogEvent ev in data.Events)
                output.WriteLine($"    {LogEventFormatter.FormatBody(ev)}");

            output.WriteLine();
            // Only a non-negative change gets an explicit plus; a negative one already has its own
            // minus, for example 5 -> 3 prints (-2) and 3 -> 5 prints (+2).
            int poolDelta = data.PoolAfter - data.PoolBefore;
            string sign = poolDelta >= 0 ? "+" : "";
            output.WriteLine($"    Pool:   {data.PoolBefore} -> {data.PoolAfter} cards ({sign}{poolDelta})");
            output.WriteLine($"    Deck:   {data.DeckBefore} -> {data.DeckAfter} remaining");
            output.WriteLine();
            output.WriteLine(divider);
        }
    }
}
