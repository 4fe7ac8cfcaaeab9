/*
 * Drives the console's online flow against a real StandInServer on loopback, so hosting, joining
 * and a full two-player game all go through SignalR. Each Flow answers its prompts from a scripted
 * Screen, and a lobby action runs on its own task with the LobbyController, taking the place of
 * keyboard input. Player builds the answer function for a full game: set-up answers first, then it
 * always thinks and draws. Seats reads the seat names out of a lobby sync.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using GloryToRome.Console;
using GloryToRome.Engine.Models;
using GloryToRome.Engine.Protocol;
using GloryToRome.Tests.Console;

namespace GloryToRome.Tests.Online;

public class OnlineTests
{
    /// <summary>
    /// The input pump is replaced by a task that passes the controller to the test's action, which
    /// is how each test posts lobby commands.
    /// </summary>
    private static OnlineFlow Flow(string url, Screen screen, Action<LobbyController> lobby) =>
        new(new ClientConfig(url), inputPump: (controller, _) => Task.Run(() => lobby(controller)), input: screen, output: screen.Output);

    [Fact]
    public async Task HostingCreatesARoomAndShowsItsLobby()
    {
        await using var server = await StandInServer.Start();
        var screen = new Screen("Alice", "2", "2");

        Flow(server.Url, screen, lobby =>
        {
            // With only the host seated, Start is refused, and Leave then ends the flow.
            lobby.PostCommand(LobbyCommand.Start);
            lobby.PostCommand(LobbyCommand.Leave);
        }).Host();

        var text = screen.Text;
        Assert.Matches("Room created. Share this join code: [A-Z0-9]{4}-[A-Z0-9]{4}", text);
        Assert.Contains("Game:         Imperium - training", text);
        Assert.Contains("1. Alice  [host]  (you)", text);
        Assert.Contains("Need at least 2 players to start.", text);
        Assert.Contains("Left the lobby.", text);
    }

    [Fact]
    public async Task JoiningWithATypedCodeTakesASeatInTheHostsRoom()
    {
        await using var server = await StandInServer.Start();
        await using var host = new SignalRServerConnection(server.Url);
        // A BlockingCollection keeps the host's messages in arrival order, and Take waits for each
        // one.
        var hostSees = new BlockingCollection<ServerMessage>();
        host.MessageReceived += hostSees.Add;
        await host.ConnectAsync();
        var code = (await host.CreateRoomAsync(new CreateRoomRequest(ProtocolInfo.Version, "Alice", GameVersion.Republic, true, false))).JoinCode!;
        // The typed code is lower-cased and split by a hyphen, so the join has to normalise it.
        var screen = new Screen("Bob", code[..4].ToLowerInvariant() + "-" + code[4..].ToLowerInvariant());

        Flow(server.Url, screen, lobby =>
        {
            lobby.PostCommand(LobbyCommand.Start);
            lobby.PostCommand(LobbyCommand.Leave);
        }).Join();

        Assert.Contains("1. Alice  [host]", screen.Text);
        Assert.Contains("2. Bob  (you)", screen.Text);
        Assert.Contains("Left the lobby.", screen.Text);
        // The first sync shows Bob taking a seat and the second shows him gone after he leaves.
        Assert.Equal(["Alice", "Bob"], Seats(hostSees.Take()));
        Assert.Equal(["Alice"], Seats(hostSees.Take()));
        // Once Bob has left, the host alone cannot start.
        Assert.Equal(StartGameOutcome.NotEnoughPlayers, (await host.StartGameAsync()).Outcome);
    }

    [Fact]
    public async Task BothSeatsPlayAHostedGameToTheResult()
    {
        await using var server = await StandInServer.Start();
        string? code = null;
        var hostScreen = new Screen(Player(["Alice", "1", "2"]));
        // The guest waits up to ten seconds for the host to publish the code and answers null if
        // it never appears.
        var guestScreen = new Screen(Player(["Bob"], () => SpinWait.SpinUntil(() => code != null, 10_000) ? code : null));

        var host = Task.Run(() => Flow(server.Url, hostScreen, lobby =>
        {
            // The nine captured characters are the code with its hyphen; the host starts only once
            // Bob's seat appears or ten seconds pass.
            code = Regex.Match(hostScreen.Text, "join code: (.{9})").Groups[1].Value;
            SpinWait.SpinUntil(() => hostScreen.Text.Contains("2. Bob"), 10_000);
            lobby.PostCommand(LobbyCommand.Start);
        }).Host());
        var guest = Task.Run(() => Flow(server.Url, guestScreen, _ => { }).Join());
        // The two-minute cap makes a stuck game fail the test instead of hanging it.
        await Task.WhenAll(host, guest).WaitAsync(TimeSpan.FromMinutes(2));

        foreach (var text in new[] { hostScreen.Text, guestScreen.Text })
        {
            Assert.Contains("GAME OVER - Deck Exhausted", text);
            // Both screens must show a seat name followed by an asterisk in the result.
            Assert.Matches(@"(Alice|Bob)\* ", text);
            Assert.EndsWith("Returning to the main menu." + Environment.NewLine, text);
        }
    }

    /// <summary>Answers the set-up questions, then always thinks and draws.</summary>
    private static Func<string, string?> Player(string[] setup, Func<string?>? joinCode = null)
    {
        // Queued set-up answers are used first, except that the join-code prompt always gets the
        // code. After that, Thinker prompts pick Draw, "Choose an action:" gets "0", and anything
        // else gets an empty answer.
        var answers = new Queue<string>(setup);
        return fresh =>
            joinCode != null && fresh.Contains("Enter join code") ? joinCode()
            : answers.Count > 0 ? answers.Dequeue()
            : fresh.Contains("Thinker action") ? Regex.Match(fresh, @"(\d+)\. Draw").Groups[1].Value
            : fresh.Contains("Choose an action:") ? "0"
            : "";
    }

    private static IEnumerable<string> Seats(ServerMessage message) =>
        Assert.IsType<LobbySyncMessage>(message).Lobby.Seats.Select(s => s.DisplayName);
}
