/*
 * Normalises room codes for input and display, and runs the lobby as a single-consumer event loop.
 * Other threads post server messages, user commands and connection transitions into a blocking
 * queue, and Run drains that queue on its calling thread. Run redraws the seat map on each lobby
 * sync and returns an outcome when the game starts, the room closes, the client leaves or the
 * connection fails. Server calls made from the loop are waited on synchronously, so no further
 * events are handled until each one finishes.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Console;

/// <summary>
/// Normalises typed/pasted room codes to uppercase letters and digits.
/// </summary>
public static class JoinCodeText
{
    /// <summary>
    /// Keeps only letters and digits, then uppercases them, and a null code yields an empty string;
    /// for example "ab-12 cd" becomes "AB12CD".
    /// </summary>
    public static string Normalise(string? code) =>
        new string((code ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();

    public static string ForDisplay(string? code)
    {
        var normalised = Normalise(code);
        // Only an eight-character code is split into two groups of four, so "abcd efgh" shows as
        // "ABCD-EFGH"; codes of any other length are returned unsplit.
        return normalised.Length == 8
            ? normalised[..4] + "-" + normalised[4..]
            : normalised;
    }
}

/// <summary>
/// The lobby screen: shows the seat map and, as host, starts the game. Posted events cover
/// user commands, server messages, and transport reconnect/close transitions.
/// </summary>
public sealed class LobbyController
{
    private readonly IServerConnection _connection;
    private readonly TextWriter _out;
    private readonly int _yourSeatIndex;
    /// <summary>
    /// Shared between the threads that call the Post methods and the thread running Run, which is
    /// the only consumer.
    /// </summary>
    private readonly BlockingCollection<LobbyEvent> _events = new();
    /// <summary>
    /// Replaced on every LobbySyncMessage, so YouAreCreator and the rendered seat map always follow
    /// the latest sync.
    /// </summary>
    private LobbyView _lobby;

    public LobbyController(
        IServerConnection connection,
        TextWriter output,
        LobbyView initialLobby,
        int yourSeatIndex)
    {
        _connection = connection;
        _out = output;
        _lobby = initialLobby;
        _yourSeatIndex = yourSeatIndex;
    }

    public void PostServerMessage(ServerMessage message) =>
        _events.Add(new ServerMessageEvent(message));

    public void PostCommand(LobbyCommand command) =>
        _events.Add(new CommandEvent(command));

    /// <summary>
    /// The exception is dropped, and only the transition itself is queued; PostConnectionClosed
    /// does the same.
    /// </summary>
    public void PostReconnecting(Exception error) =>
        _events.Add(new LobbyReconnectingEvent());

    public void PostRejoined(RejoinResult result) =>
        _events.Add(new LobbyRejoinedEvent(result));

    public void PostConnectionClosed(Exception error) =>
        _events.Add(new LobbyConnectionClosedEvent());

    /// <summary>
    /// False when your seat index is absent from the current seat list.
    /// </summary>
    private bool YouAreCreator =>
        _lobby.Seats.FirstOrDefault(s => s.SeatIndex == _yourSeatIndex)?.IsCreator ?? false;

    /// <summary>
    /// Blocks until the game starts, the room is closed, or this client leaves. Returns the
    /// <see cref="LobbyOutcome"/>.
    /// </summary>
    public LobbyOutcome Run(CancellationToken cancellationToken = default)
    {
        RenderLobby();

        // Blocks until an event arrives; cancelling the token throws OperationCanceledException
        // out of Run instead of returning an outcome.
        foreach (var evt in _events.GetConsumingEnumerable(cancellationToken))
        {
            switch (evt)
            {
                case ServerMessageEvent { Message: var message }:
                    var outcome = Handle(message);
                    if (outcome != null)
                    {
                        return outcome;
                    }
                    break;

                case CommandEvent { Command: LobbyCommand.Leave }:
                    SafeLeave();
                    return new Left();

                case CommandEvent { Command: LobbyCommand.Start }:
                    TryStart();
                    break;

                case LobbyReconnectingEvent:
                    _out.WriteLine("    Connection lost - reconnecting...");
                    break;

                case LobbyRejoinedEvent { Result: var result }:
                    // Any rejoin outcome other than Rejoined ends the lobby as ConnectionFailed.
                    if (result.Outcome == RejoinOutcome.Rejoined)
                    {
                        _out.WriteLine("    Reconnected.");
                    }
                    else
                    {
                        return new ConnectionFailed();
                    }
                    break;

                case LobbyConnectionClosedEvent:
                    return new ConnectionFailed();
            }
        }

        // Reached only once the queue is marked complete for adding and is empty.
        return new Left();
    }

    /// <summary>
    /// Returns null to keep the loop running; only GameSyncMessage and RoomClosedMessage end the
    /// lobby, and other messages are ignored.
    /// </summary>
    private LobbyOutcome? Handle(ServerMessage message)
    {
        switch (message)
        {
            case GameSyncMessage sync:
                return new GameStarted(sync);

            case RoomClosedMessage closed:
                return new RoomClosed(closed.Reason);

            case LobbySyncMessage sync:
                _lobby = sync.Lobby;
                RenderLobby();
                return null;

            default:
                return null;
        }
    }

    private void TryStart()
    {
        // A non-host asking to start is ignored silently; the server would also answer NotCreator.
        if (!YouAreCreator)
        {
            return;
        }

        // This is only a local check for the minimum; the server decides the upper limit and
        // reports NotEnoughPlayers.
        if (_lobby.Seats.Count < LobbyRenderer.MinPlayers)
        {
            _out.WriteLine(
                "    Need at least 2 players to start.");
            return;
        }

        // Blocks the loop until the server answers; a Started result prints nothing, and Run
        // returns only when a later GameSyncMessage arrives.
        var result = _connection.StartGameAsync().GetAwaiter().GetResult();
        if (result.Outcome != StartGameOutcome.Started)
        {
            _out.WriteLine("    Cannot start: " + StartMessage(result.Outcome));
        }
    }

    private static string StartMessage(StartGameOutcome outcome) => outcome switch
    {
        StartGameOutcome.NotCreator => "only the host can start a game.",
        StartGameOutcome.NotEnoughPlayers => "need between 2 and 5 players.",
        StartGameOutcome.AlreadyStarted => "the game has already started.",
        _ => outcome.ToString()
    };

    private void SafeLeave()
    {
        // Any failure is swallowed, so a Leave command always ends Run with Left.
        try { _connection.LeaveRoomAsync().GetAwaiter().GetResult(); }
        catch { /* already gone */ }
    }

    private void RenderLobby() =>
        LobbyRenderer.Render(_out, _lobby, _yourSeatIndex, YouAreCreator);
}
