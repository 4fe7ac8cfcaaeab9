/*
 * Tests the online flow against a FakeConnection, with the lobby callback playing the server: it
 * pushes sync messages and calls the client's prompt handler, while Screen scripts what the user
 * types. Flow wires one fake into an OnlineFlow, and Host() runs until the game ends. The tests
 * check prompt answers, rendered boards, results, and a failed rejoin.
 */
using GloryToRome.Console;
using GloryToRome.Engine.Models;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Tests.Console;

public class OnlineClientTests
{
    /// <summary>
    /// The connection factory ignores its argument and returns the shared fake, so the test sees
    /// the same PromptHandler the flow sets. Task.Run puts the server side on a pool thread, away
    /// from the thread that reads input.
    /// </summary>
    private static OnlineFlow Flow(FakeConnection connection, Screen screen, Action<LobbyController>? lobby = null) =>
        new(new ClientConfig("http://fake/game"), _ => connection,
            (controller, _) => Task.Run(() => lobby?.Invoke(controller)), screen, screen.Output);

    [Fact]
    public void TheGameClientAnswersAPromptOnTheLatestBoardAndShowsTheResult()
    {
        // The seeded Random fixes the deal, which keeps the hand count in the expected tiebreak
        // message stable.
        var game = GameSetup.CreateGame(["Ann", "Bob"], GameVersion.Republic, new Random(3));
        var start = new GameStartInfo(["Ann", "Bob"]);
        // The view is built before Bob's hand is cleared and the game is ended, so the first board
        // shows play in progress while the result is scored afterwards.
        var sync = new GameSyncMessage(start, PlayerViewFactory.Build(game, 0, TurnPhase.LeaderDecision), [], null);
        game.Players[1].Hand.Clear();
        game.IsGameOver = true;
        game.EndReason = GameEndReason.DeckExhausted;
        var result = ScoreCalculator.Calculate(game, isTrainingGame: false);
        var connection = new FakeConnection();
        PromptResponse? answer = null;
        // "Ann" and the two "1"s get the player into a created room. At "Pick a card:", "?" opens
        // help and "0" leaves it. "2" picks Dock and "y" answers the confirm.
        var screen = new Screen("Ann", "1", "1", "?", "0", "2", "y");

        Flow(connection, screen, _ =>
        {
            connection.Push(sync);
            // .Result blocks the lobby task until the client answers; Dock is shown as option 2
            // but the reply carries the zero-based index 1.
            answer = connection.PromptHandler!(new GamePrompt(PromptKind.Menu, "Pick a card:", ["Bar", "Dock"])).Result;
            var confirmed = connection.PromptHandler!(new GamePrompt(PromptKind.Confirm, "Sure?", [])).Result;
            // The result is sent only when the confirm came back Yes, so the game-over text proves
            // "y" reached the handler.
            connection.Push(sync with { View = PlayerViewFactory.Build(game, 0, TurnPhase.Cleanup), Result = confirmed.Yes ? result : null });
        }).Host();

        Assert.Equal([1], answer!.Choices);
        var text = screen.Text;
        Assert.Contains("Room created. Share this join code: ABCD-2345", text);
        Assert.Contains("YOUR STATUS (Ann)", text);
        var help = text.IndexOf("═══ HELP ═══");
        // Help must appear between the first and last print of the menu, so the menu was shown
        // again after help.
        Assert.InRange(help, text.IndexOf("Pick a card:") + 1, text.LastIndexOf("Pick a card:"));
        Assert.Contains("GAME OVER - Deck Exhausted", text);
        Assert.Contains("Ann wins! (tiebreak - 5 cards in hand vs 0)", text);
        Assert.EndsWith("Returning to the main menu." + Environment.NewLine, text);
    }

    [Fact]
    public void EachPromptKindIsAnsweredWithTheMatchingMenu()
    {
        var game = GameSetup.CreateGame(["Ann", "Bob"], GameVersion.Republic);
        var sync = new GameSyncMessage(new GameStartInfo(["Ann", "Bob"]), PlayerViewFactory.Build(game, 0, TurnPhase.ActionPhase), [], null);
        var connection = new FakeConnection();
        var answers = new List<PromptResponse>();
        // After the three room answers: "0" picks Think from a zero-based menu. The next "0" takes
        // the skip option and gives no choice. "3 1" selects c then a, which comes back as [2, 0].
        // "" acknowledges the notice.
        var screen = new Screen("Ann", "1", "1", "0", "0", "3 1", "");

        Flow(connection, screen, _ =>
        {
            connection.Push(sync);
            foreach (var prompt in new GamePrompt[]
            {
                new(PromptKind.Menu, "Lead:", ["Think", "Lead"], ZeroBased: true),
                new(PromptKind.OptionalMenu, "Reveal:", ["Bar"], SkipLabel: "Skip this action"),
                new(PromptKind.MultiSelect, "Surrender:", ["a", "b", "c"], Min: 2, Max: 2),
                new(PromptKind.Acknowledge, "Pass to Bob.", []),
            })
                answers.Add(connection.PromptHandler!(prompt).Result);
            // A result with no view change ends the flow; only the winner and end reason are
            // filled in.
            connection.Push(sync with { Result = new GameResult { WinnerIndex = 1, EndReason = GameEndReason.Surrender } });
        }).Host();

        // Each menu kind reports zero-based choices, keeping the order typed, and skip and
        // acknowledge report none.
        Assert.Equal([[0], [], [2, 0], []], answers.Select(a => a.Choices.ToArray()));
        Assert.Contains("0. Skip this action", screen.Text);
        Assert.Contains("Bob wins by Surrender!", screen.Text);
    }

    [Fact]
    public void ALostConnectionEndsTheGame()
    {
        var game = GameSetup.CreateGame(["Ann", "Bob"], GameVersion.Republic);
        var connection = new FakeConnection();
        // Only the room answers are scripted, so the flow must end without answering any game
        // prompt.
        var screen = new Screen("Ann", "1", "1");

        Flow(connection, screen, _ =>
        {
            connection.Push(new GameSyncMessage(new GameStartInfo(["Ann", "Bob"]), PlayerViewFactory.Build(game, 0, TurnPhase.LeaderDecision), [], null));
            // An UnknownToken rejoin ends the game with a message instead of waiting for more
            // syncs.
            connection.PushRejoined(new RejoinResult(RejoinOutcome.UnknownToken, null, null));
        }).Host();

        Assert.Contains("Could not rejoin the game.", screen.Text);
    }
}
