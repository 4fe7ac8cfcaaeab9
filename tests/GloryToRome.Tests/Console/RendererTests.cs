/*
 * Checks the console renderers on fixed states. Width helpers must count only visible characters,
 * board panels must line up despite colour codes, log events must read as sentences, the result
 * table must mark winners and explain tiebreaks, and the lobby must show seats and options for the
 * viewing seat. Most checks strip styling with Screen.Plain first.
 */
using GloryToRome.Console;
using GloryToRome.Engine.Models;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Tests.Console;

public class RendererTests
{
    [Fact]
    public void StyledTextIsMeasuredAndCutByWhatShows()
    {
        // The styled string mixes nested bold and colour codes, so its raw length is larger than
        // what shows.
        var styled = "Hand: " + ConsoleColour.Bold(ConsoleColour.ForMaterial(Material.Brick, "Brick")) + ConsoleColour.Jack("Jack");
        Assert.NotEqual(styled.Length, ConsoleColour.VisibleLength(styled));
        Assert.Equal("Hand: BrickJack".Length, ConsoleColour.VisibleLength(styled));

        // A cut at 9 visible characters takes "Hand: " (6) plus "Bri" (3), stopping inside the
        // coloured word; the cut ends with a reset code so the colour does not spill into later
        // output.
        var cut = ConsoleColour.TruncateVisible(styled, 9);
        Assert.Equal("Hand: Bri", Screen.Plain(cut));
        Assert.EndsWith("\u001b[0m", cut);
        // Text with no escape codes is cut plainly, with no reset added.
        Assert.Equal("plain", ConsoleColour.TruncateVisible("plain text", 5));
    }

    [Fact]
    public void EveryLineOfABoardPanelHasTheSameVisibleWidth()
    {
        // The long second name and the seed fix a layout whose widths can be checked.
        var game = GameSetup.CreateGame(["Ann", "A player with a very long name indeed, longer than the panel"], GameVersion.Imperium, new Random(5));
        // Twelve cards are enough for the stockpile line to wrap inside the panel.
        game.Players[0].Stockpile.AddRange(game.Deck.Take(12));
        var output = new StringWriter();

        GameRenderer.RenderPublicState(game, 0, output);
        GameRenderer.RenderPlayerView(game, game.Players[0], TurnPhase.FollowPhase, output);

        var lines = output.ToString().Split(Environment.NewLine);
        // The panel runs from the "YOUR STATUS" line to the first empty line.
        var panel = lines.SkipWhile(l => !l.Contains("YOUR STATUS")).TakeWhile(l => l.Length > 0).ToList();
        Assert.Contains("Follow or Think", Screen.Plain(panel[0]));
        // Twelve stockpile cards wrap onto lines indented under the first.
        Assert.Contains(panel, l => Screen.Plain(l).StartsWith(ConsoleColour.PanelV + "            "));
        // A single distinct visible width means every border, wrapped or not, lines up.
        Assert.Single(panel.Select(ConsoleColour.VisibleLength).Distinct());
        // The first four output lines form the public-state header box, whose second line names
        // the edition.
        var header = lines.Take(4).ToList();
        Assert.Single(header.Select(ConsoleColour.VisibleLength).Distinct());
        Assert.Contains("Imperium Edition", header[1]);
    }

    [Fact]
    public void LogEventsReadAsSentences()
    {
        string Text(LogEvent e) => Screen.Plain(LogEventFormatter.Format(e));
        // Two Brick were demanded, the pool's Brick was taken, and Bob was protected by a Wall,
        // which the formatter must report.
        var resolution = new LegionaryResolution([Material.Brick, Material.Brick], false,
            [new PoolLegionaryResult(Material.Brick, true)],
            [new NeighborLegionaryResult(1, "Bob", true, "Wall", [], [])]);

        Assert.Equal("[Turn 3] Ann leads Laborer", Text(new LeadEvent(0, "Ann", Role.Laborer) { Turn = 3 }));
        Assert.Equal("[Turn 1] Bob thinks (draws 1 card)", Text(new ThinkerEvent(1, "Bob", false, false, 1) { Turn = 1 }));
        // The same event with both flags set and zero cards drawn reads as an Academy think that
        // takes a Jack.
        Assert.Equal("[Turn 1] Bob Academy Thinker (takes Jack)", Text(new ThinkerEvent(1, "Bob", true, true, 0) { Turn = 1 }));
        // Only the start is fixed here; the text after the influence gain is not checked.
        Assert.StartsWith("[Turn 2] Ann completes Insula (+1 Influence, ", Text(new StructureCompletedEvent(0, "Ann", CardName.Insula, 1) { Turn = 2 }));
        Assert.Contains("Brick ×2", Text(new LegionaryDemandEvent(0, "Ann", resolution)));
        Assert.Contains("Bob: protected", Text(new LegionaryDemandEvent(0, "Ann", resolution)));
    }

    [Fact]
    public void TheResultTableMarksTheWinnerAndExplainsATiebreak()
    {
        // Three players with a seeded deal, so the vault card's value is the same every run.
        var game = GameSetup.CreateGame(["Ann", "Maximus", "Cato"], GameVersion.Republic, new Random(2));
        game.IsGameOver = true;
        game.EndReason = GameEndReason.Catacomb;
        // Maximus sits at the leader index, which decides the positional tiebreak below.
        game.LeaderIndex = 1;
        // Empty hands mean a score tie cannot be broken by hand size until a card is added.
        foreach (var p in game.Players) p.Hand.Clear();
        game.Players[0].Vault.Add(game.Deck[0]);

        string Render()
        {
            var output = new StringWriter();
            GameResultRenderer.Render(ScoreCalculator.Calculate(game, isTrainingGame: false), game, output);
            return Screen.Plain(output.ToString());
        }

        var lines = Render().Split(Environment.NewLine);
        Assert.Contains("GAME OVER - Catacomb", lines);
        Assert.Contains("Player  Influence Vault Bonus Buildings TOTAL", lines);
        // Ann's total adds 2 influence, her one vault card's value, and 3 merchant bonus for
        // holding that material alone, right-aligned in five columns; a value-1 card would end the
        // row with "    6".
        Assert.Contains(lines, l => l.StartsWith("Ann*    ") && l.EndsWith($"{2 + game.Deck[0].Name!.Value.GetValue() + 3,5}"));
        Assert.Contains("Ann wins!", lines);
        // Each merchant-bonus row holds two entries, the right one starting in the same column.
        Assert.All(lines.SkipWhile(l => l != "Merchant Bonuses:").Skip(1).Take(3), row => Assert.Matches(@"^ .{23} \w+: ", row));

        // With the vault cleared, all three tie on score and on zero cards, so position decides
        // and the leader Maximus wins.
        game.Players[0].Vault.Clear();
        Assert.Contains("Maximus wins! (tiebreak - position, tied on 0 cards in hand)", Render());
        // One card in Cato's hand breaks the tie on hand size before position is consulted.
        game.Players[2].Hand.Add(game.Deck[1]);
        Assert.Contains("Cato wins! (tiebreak - 1 cards in hand vs 0)", Render());
    }

    [Fact]
    public void TheLobbyShowsTheSeatsAndWhatThisSeatCanDo()
    {
        string Render(LobbyView lobby, int you, bool creator)
        {
            var output = new StringWriter();
            LobbyRenderer.Render(output, lobby, you, creator);
            return Screen.Plain(output.ToString());
        }
        var ann = new SeatView(0, "Ann", true, true);
        var bob = new SeatView(2, "Bob", false, false);

        // Seat numbers print one-based, and one seated player is below the two needed to start.
        var alone = Render(FakeConnection.Lobby(ann), 0, true);
        Assert.Contains("Join code:    ABCD-2345", alone);
        Assert.Contains("1. Ann  [host]  (you)", alone);
        Assert.Contains("Waiting for players (2 needed to start)", alone);

        // Only the creator's view offers the start key once two seats are filled.
        Assert.Contains("Press [S] to start the game", Render(FakeConnection.Lobby(ann, bob), 0, true));
        // A guest at seat index 2 sees Bob as "3." and is told the host will start.
        var guest = Render(FakeConnection.Lobby(ann, bob), 2, false);
        Assert.Contains("Players (2/5):", guest);
        Assert.Contains("3. Bob  (you)  (disconnected)", guest);
        Assert.Contains("Waiting for the host to start the game", guest);
    }
}
