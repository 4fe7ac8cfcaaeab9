/*
 * Runs whole games through GameLoop and checks that each one ends with a result. In the first test
 * a scripted screen plays a leader whose Thinker draws the deck's last card; the others let seeded
 * random players finish games under two rule sets. ResultScreen keeps the result passed to
 * ShowGameResult and counts turn summaries, so a test can tell whether the game ended partway
 * through a turn.
 */
using System.Text.RegularExpressions;
using GloryToRome.Console;
using GloryToRome.Engine.Models;
using GloryToRome.Tests.Console;
using static GloryToRome.Tests.Engine.Table;

namespace GloryToRome.Tests.Engine;

public class WholeGameTests
{
    /// <summary>
    /// Re-implements only the two IScreenManager calls the tests read; every other screen call goes
    /// to NullScreenManager.
    /// </summary>
    private sealed class ResultScreen : NullScreenManager, IScreenManager
    {
        public GameResult? Result { get; private set; }
        public int Summaries { get; private set; }
        void IScreenManager.ShowGameResult(GameResult result, GameState game) => Result = result;
        void IScreenManager.ShowTurnSummary(TurnSummaryData data) => Summaries++;
    }

    [Fact]
    public void AnAcademyThinkerThatDrawsTheLastCardEndsTheGameBeforeCleanup()
    {
        var game = Game();
        var leader = game.Players[0];
        Build(game, leader, CardName.Academy);
        leader.Hand.AddRange([C(CardName.Dock), C(CardName.Bar)]);
        // One card is left in the deck, so a single Draw empties it.
        game.Deck.RemoveRange(0, game.Deck.Count - 1);
        // The first Thinker prompt takes a Jack and the second draws; Assert.Empty later checks
        // that both prompts were shown.
        var thinker = new Queue<string>(["Take a Jack", "Draw"]);
        // Each prompt is answered by finding the numbered option in the newly printed text: lead
        // with Dock, answer "0" when shown the Role, take the next queued Thinker choice, and
        // otherwise lay a Bar foundation.
        var screen = new Screen(fresh =>
            fresh.Contains("you are the Leader") ? Regex.Match(fresh, @"(\d+)\. Lead with Dock").Groups[1].Value
            : fresh.Contains("the Role is") ? "0"
            : fresh.Contains("Thinker action") ? Regex.Match(fresh, @"(\d+)\. " + thinker.Dequeue()).Groups[1].Value
            : Regex.Match(fresh, @"(\d+)\. Lay Foundation: Bar").Groups[1].Value);
        var results = new ResultScreen();

        new GameLoop(game, new TurnManager(game), new ActionDispatcher(), new EngineGameInput(new InputHandler(screen, screen.Output), new PlainLabelFormatter()), results).Run();

        Assert.Equal(GameEndReason.DeckExhausted, game.EndReason);
        Assert.Empty(thinker);
        // No turn summary at all means the game stopped inside the first turn, before cleanup
        // reported it.
        Assert.Equal(0, results.Summaries);
        Assert.NotNull(results.Result);
    }

    [Theory]
    [InlineData(GameVersion.Republic, true, 3)]
    [InlineData(GameVersion.Imperium, false, 4)]
    public void AGameSetUpAndRunPlaysToAResult(GameVersion version, bool buildingPowers, int players)
    {
        // Setup and every player channel are seeded, so each of the five seeds gives a different
        // game that repeats the same way on every run.
        for (var seed = 1; seed <= 5; seed++)
        {
            var names = Enumerable.Range(1, players).Select(i => "P" + i).ToArray();
            var game = GameSetup.CreateGame(names, version, new Random(seed), buildingPowersEnabled: buildingPowers);
            // Channel seeds are seed*10+i; for seed 2 with three players that is 20, 21 and 22, so
            // no two players share a random stream.
            var inputs = names.Select((_, i) => (IGameInput)new EngineGameInput(new ScriptedChannel(seed * 10 + i), new PlainLabelFormatter())).ToList();
            var screen = new ResultScreen();

            new GameLoop(game, new TurnManager(game), new ActionDispatcher(), new PlayerRoutedGameInput(inputs), screen).Run();

            Assert.True(game.IsGameOver);
            Assert.NotNull(screen.Result);
            // The screen's result must report the game's own end reason, and the action log must
            // close with a GameOverEvent.
            Assert.Equal(game.EndReason, screen.Result!.EndReason);
            Assert.IsType<GameOverEvent>(game.ActionLog.Events[^1]);
            // With building powers off, no player may score building bonus VP.
            if (!buildingPowers)
                Assert.All(screen.Result.PlayerScores, s => Assert.Equal(0, s.BuildingBonusVp));
        }
    }
}
