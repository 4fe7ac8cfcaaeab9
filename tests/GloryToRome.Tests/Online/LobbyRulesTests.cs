/*
 * Checks the console lobby and the online join and host flows against a FakeConnection that
 * records each call, so no server is needed. The tests cover join code formatting, which seat may
 * send a start request, how queued server messages and reconnect events redraw or end the lobby,
 * and the text shown when a join or a host attempt fails. Commands and messages are posted before
 * Run, and Run works through them in the order they were posted.
 */
using GloryToRome.Console;
using GloryToRome.Engine.Protocol;
using GloryToRome.Tests.Console;

namespace GloryToRome.Tests.Online;

public class LobbyRulesTests
{
    private static readonly SeatView Ann = new(0, "Ann", true, true);
    private static readonly SeatView Bob = new(1, "Bob", true, false);

    [Fact]
    public void JoinCodesAreNormalisedAndShownInTwoHalves()
    {
        // Normalise trims, drops the hyphen and upper-cases; ForDisplay splits eight characters
        // into two halves of four, but the three-character "a-b-1" comes back as "AB1" with no
        // hyphen.
        Assert.Equal("AB12CD34", JoinCodeText.Normalise(" ab12-cd34 "));
        Assert.Equal("AB12-CD34", JoinCodeText.ForDisplay("ab12cd34"));
        Assert.Equal("AB1", JoinCodeText.ForDisplay("a-b-1"));
    }

    [Fact]
    public void OnlyTheCreatorWithTwoSeatsAsksTheServerToStart()
    {
        // AlreadyStarted is returned to the one Run whose request reaches the server, so its
        // refusal message can be checked.
        var connection = new FakeConnection { StartResult = new(StartGameOutcome.AlreadyStarted) };
        // Start then Leave are queued before Run, so the lobby handles the start attempt and then
        // leaves, returning Left.
        string Run(SeatView[] seats, int you)
        {
            var output = new StringWriter();
            var lobby = new LobbyController(connection, output, FakeConnection.Lobby(seats), you);
            lobby.PostCommand(LobbyCommand.Start);
            lobby.PostCommand(LobbyCommand.Leave);
            Assert.IsType<Left>(lobby.Run());
            return Screen.Plain(output.ToString());
        }

        // With one seat the start is refused locally and no request is sent.
        Assert.Contains("Need at least 2 players to start.", Run([Ann], 0));
        // Seat 1 is not the creator, so its Start sends nothing either.
        Run([Ann, Bob], 1);
        Assert.DoesNotContain("start", connection.Calls);
        Assert.Contains("Cannot start: the game has already started.", Run([Ann, Bob], 0));
        // Only the third run sent a start request, and all three runs sent leave.
        Assert.Equal(["leave", "leave", "start", "leave"], connection.Calls);
    }

    [Fact]
    public void ServerMessagesAndConnectionEventsEndOrRedrawTheLobby()
    {
        var connection = new FakeConnection();
        var output = new StringWriter();
        var lobby = new LobbyController(connection, output, FakeConnection.Lobby(Ann), 0);
        // The lobby processes a sync adding Bob, a lost connection, a successful rejoin and then a
        // close, and the close makes Run return RoomClosed.
        lobby.PostServerMessage(new LobbySyncMessage(FakeConnection.Lobby(Ann, Bob)));
        lobby.PostReconnecting(new Exception());
        lobby.PostRejoined(new RejoinResult(RejoinOutcome.Rejoined, 0, null));
        lobby.PostServerMessage(new RoomClosedMessage(RoomCloseReason.Expired));

        Assert.Equal(new RoomClosed(RoomCloseReason.Expired), lobby.Run());
        var text = Screen.Plain(output.ToString());
        Assert.Contains("2. Bob", text);
        Assert.Contains("Connection lost - reconnecting...", text);
        Assert.Contains("Reconnected.", text);

        // The same lobby can run again; a rejoin with an unknown token ends it with
        // ConnectionFailed.
        lobby.PostRejoined(new RejoinResult(RejoinOutcome.UnknownToken, null, null));
        Assert.IsType<ConnectionFailed>(lobby.Run());
    }

    [Theory]
    [InlineData(JoinRoomOutcome.UnknownCode, "Could not join: no open room has that code.")]
    [InlineData(JoinRoomOutcome.GameInProgress, "Could not join: that game has already started.")]
    public void AFailedJoinSaysWhyAndGoesBack(JoinRoomOutcome outcome, string message)
    {
        var connection = new FakeConnection { JoinResult = new(outcome, null, null, null) };
        // The screen supplies the name, then the code as typed, in lower case with a hyphen.
        var screen = new Screen("Bob", "zzzz-zzzz");

        new OnlineFlow(new ClientConfig("http://fake/game"), _ => connection, input: screen, output: screen.Output).Join();

        Assert.Contains(message, screen.Text);
        // The code is normalised before sending, and a failed join makes no further calls.
        Assert.Equal(["join ZZZZZZZZ"], connection.Calls);
    }

    [Fact]
    public void AClosedRoomReturnsToTheMenu()
    {
        // The first Host fails with ServerFull. The second uses the default CreateResult of a new
        // FakeConnection and succeeds, and its input pump pushes a RoomClosed(Aborted) message to
        // end that lobby.
        var connection = new FakeConnection { CreateResult = new(CreateRoomOutcome.ServerFull, null, null, null, null) };
        var screen = new Screen("Ann", "1", "1", "Ann", "1", "1");
        var flow = new OnlineFlow(new ClientConfig("http://fake/game"), _ => connection,
            (_, _) => Task.Run(() => connection.Push(new RoomClosedMessage(RoomCloseReason.Aborted))), screen, screen.Output);

        flow.Host();
        connection.CreateResult = new FakeConnection().CreateResult;
        flow.Host();

        Assert.Contains("Could not host: the server is full; try again later.", screen.Text);
        Assert.Contains("The room closed (Aborted). Returning to the menu.", screen.Text);
    }
}
