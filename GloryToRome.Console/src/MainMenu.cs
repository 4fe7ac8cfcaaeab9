/*
 * Runs the top-level menu as a loop that shows the choices, acts on one, and comes back until Quit
 * is picked. A local game goes from setup prompts through game creation to a full game loop.
 * Hosting or joining hands control to a new online flow that shares this menu's config, connection
 * factory and text streams.
 */
using GloryToRome.Engine.Models;

namespace GloryToRome.Console;

/// <summary>
/// The app's top-level launcher: Local game / Host online / Join online / Quit.
/// The Local path runs the
/// <c>GameSetupFlow → CreateGame → ShowSetupResult → GameLoop.Run</c> sequence.
/// </summary>
public sealed class MainMenu
{
    private readonly TextReader _in;
    readonly TextWriter _out;
    private readonly InputHandler _input;
    private readonly ClientConfig _config;
    private readonly Func<string, IServerConnection>? _connectionFactory;

    /// <summary>
    /// The connection factory may be null and is passed on as is; reader and writer fall back to
    /// the console streams, so tests can supply their own.
    /// </summary>
    public MainMenu(ClientConfig config, Func<string, IServerConnection>? connectionFactory = null,
        TextReader? input = null, TextWriter? output = null)
    {
        _config = config;
        _connectionFactory = connectionFactory;
        _in = input ?? System.Console.In;
        _out = output ?? System.Console.Out;
        // Prompts and answers for the menu go through the same reader and writer as the setup and
        // online flows.
        _input = new InputHandler(_in, _out);
    }

    public void Run()
    {
        // Returns only on Quit; after a local game or an online flow finishes, the menu is shown
        // again.
        while (true)
        {
            var choice = _input.ChooseOne("Glory to Rome " + BuildInfo.Version + " - main menu:", [
                ("Local game (hot-seat)", MenuChoice.Local), ("Host online game", MenuChoice.Host),
                ("Join online game", MenuChoice.Join), ("Quit", MenuChoice.Quit)
            ]);
            switch (choice)
            {
                case MenuChoice.Quit:
                    return;
                case MenuChoice.Local:
                    RunLocalGame();
                    break;
                case MenuChoice.Host:
                    NewOnlineFlow().Host();
                    break;
                case MenuChoice.Join:
                    NewOnlineFlow().Join();
                    break;
            }
        }
    }

    /// <summary>
    /// A fresh flow per choice, so one online session's flow object is never reused by the next.
    /// </summary>
    private OnlineFlow NewOnlineFlow() => new(_config, _connectionFactory, input: _in, output: _out);

    private void RunLocalGame()
    {
        var flow = new GameSetupFlow(_in, _out);
        // Setup answers feed game creation, and the result screen is shown only once the state
        // exists.
        var config = flow.Run();
        var state = GameSetup.CreateGame(config.PlayerNames, config.Version, buildingPowersEnabled: config.BuildingPowersEnabled);
        flow.ShowSetupResult(state);
        // The play phase draws on the real console through its own screen and input objects, not
        // the injected streams.
        System.Console.Clear();
        var screen = new ScreenManager();
        var input = new ConsoleGameInput();
        // Turn manager and game loop share the same state instance, so turns advanced by one are
        // seen by the other.
        var turnManager = new TurnManager(state);
        var dispatcher = new ActionDispatcher();
        new GameLoop(state, turnManager, dispatcher, input, screen).Run();
    }

    private enum MenuChoice { Local, Host, Join, Quit }
}
