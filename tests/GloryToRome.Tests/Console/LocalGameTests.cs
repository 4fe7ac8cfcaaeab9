/*
 * Drives the console front end through Screen, a fake terminal whose reply function sees only the
 * text written since the previous read, with styling codes removed. The tests cover four things: a
 * full hot-seat game started from the main menu, the setup flow refusing bad answers, help opened
 * by "?" from a menu, and what happens when scripted input runs out. The first test also points
 * System.Console at the screen.
 */
using System.Text.RegularExpressions;
using GloryToRome.Console;
using GloryToRome.Engine.Models;

namespace GloryToRome.Tests.Console;

/// <summary>
/// System.Console's streams are process-wide, so tests that swap them belong to this collection,
/// which turns off parallel runs; the class has no members and only names the collection.
/// </summary>
[CollectionDefinition(nameof(SystemConsole), DisableParallelization = true)]
public class SystemConsole;

[Collection(nameof(SystemConsole))]
public class LocalGameTests
{
    [Fact]
    public void TheMainMenusLocalGamePlaysAHotSeatGameToTheResult()
    {
        // The main menu is answered twice: "1" starts the local game, and "4" is the answer given
        // when the menu shows again after the game, after which Run returns.
        var menu = new Queue<string>(["1", "4"]);
        // Prompts are tested in order and the first match wins, so "Thinker action" is checked
        // before "Choose an action:" in case both are in the fresh text. A thinker answers with
        // the number printed before "Draw", whatever position that option has, so every think
        // draws. Any other prompt gets an empty line.
        var screen = new Screen(fresh =>
            fresh.Contains("main menu:") ? menu.Dequeue()
            : fresh.Contains("Choose version:") ? "2"
            : fresh.Contains("Number of players") ? "2"
            : fresh.Contains("Player 1 name") ? "Ann"
            : fresh.Contains("Player 2 name") ? "Bob"
            : fresh.Contains("Game mode:") ? "2"
            : fresh.Contains("Thinker action") ? Regex.Match(fresh, @"(\d+)\. Draw").Groups[1].Value
            : fresh.Contains("Choose an action:") ? "0"
            : "");
        // The real streams are saved so the finally block can restore them even if Run throws;
        // otherwise later tests would keep writing into this screen.
        var (stdin, stdout) = (System.Console.In, System.Console.Out);
        System.Console.SetIn(screen);
        System.Console.SetOut(screen.Output);
        try
        {
            new MainMenu(new ClientConfig("http://localhost:1/game"), input: screen, output: screen.Output).Run();
        }
        finally
        {
            System.Console.SetIn(stdin);
            System.Console.SetOut(stdout);
        }

        // Together these show a whole game went by: a starting player, a hand-over between seats,
        // a turn summary, the end on an empty deck, and a winner marked by an asterisk after the
        // name.
        var text = screen.Text;
        Assert.Contains("Starting player:", text);
        Assert.Contains("Pass to: ANN", text);
        Assert.Contains("END OF TURN 1 SUMMARY", text);
        Assert.Contains("GAME OVER - Deck Exhausted", text);
        Assert.Matches(@"(Ann|Bob)\*", text);
        // An empty queue proves the main menu came back after the game and both answers were used.
        Assert.Empty(menu);
    }

    [Fact]
    public void TheSetupFlowRefusesABadCountAnEmptyNameAndATakenName()
    {
        // Script trace: "1" picks the version read back as Republic, "7" is refused, "3" is
        // accepted, "" is refused as empty, "ann" is refused after "Ann" regardless of case, and
        // the final "1" picks the mode read back with building powers on.
        var screen = new Screen("1", "7", "3", "", "Ann", "ann", "Bob", "Cato", "1");
        var config = new GameSetupFlow(screen, screen.Output).Run();

        Assert.Equal(new[] { "Ann", "Bob", "Cato" }, config.PlayerNames);
        Assert.Equal((GameVersion.Republic, true), (config.Version, config.BuildingPowersEnabled));
        Assert.Contains("Please enter a number between 2 and 5.", screen.Text);
        Assert.Contains("Name cannot be empty. Try again.", screen.Text);
        Assert.Contains("Name 'ann' is already taken. Try again.", screen.Text);
    }

    [Fact]
    public void QuestionMarkAtAGameMenuOpensHelpForThatGameAndReturnsToTheMenu()
    {
        // An Imperium game, so the building reference lists the Imperium-only Senate and, per the
        // asserts, leaves out the Crane.
        var game = GameSetup.CreateGame(["Ann", "Bob"], GameVersion.Imperium);
        // "?" opens help instead of answering, the three numbers each open a section and are
        // followed by an empty line, "0" leaves help, and "2" finally answers the original menu.
        var screen = new Screen("?", "2", "", "1", "", "3", "", "0", "2");
        IPlayerInputChannel channel = new InputHandler(screen, screen.Output);
        channel.SetCurrentGame(game);

        var chosen = channel.ChooseOne("Pick:", [("first", 1), ("second", 2)]);

        Assert.Equal(2, chosen);
        var text = screen.Text;
        Assert.Contains("BUILDING REFERENCE", text);
        Assert.Contains("Senate [Imperium only]", text);
        Assert.DoesNotContain("Crane", text);
        Assert.Contains("ROLE GUIDE", text);
        Assert.Contains("GAME RULES", text);
        // Two prints of "Pick:", one before help and one after, show the menu is asked again after
        // help.
        Assert.Equal(2, Regex.Matches(text, "Pick:").Count);
    }

    [Fact]
    public void InputThatEndsAtAMenuTheHelpOrAYesNoQuestionFailsInsteadOfAskingAgain()
    {
        var game = GameSetup.CreateGame(["Ann", "Bob"], GameVersion.Republic);
        // Each case pairs a script with a call: no input at a menu, input that ends inside help,
        // and no input at a yes/no question. Screen returns null once and then throws "Script
        // exhausted.", so the "Input stream exhausted" message shows the handler fails on the
        // first null instead of asking again.
        foreach (var (script, ask) in new (string[], Action<InputHandler>)[]
        {
            ([], input => input.ChooseOne("Pick:", [("first", 1)])),
            (["?"], input => input.ChooseOne("Pick:", [("first", 1)])),
            ([], input => input.Confirm("Sure?")),
        })
        {
            var screen = new Screen(script);
            var input = new InputHandler(screen, screen.Output);
            input.SetCurrentGame(game);

            var error = Assert.Throws<InvalidOperationException>(() => ask(input));
            Assert.StartsWith("Input stream exhausted", error.Message);
        }
    }
}
