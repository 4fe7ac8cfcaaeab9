using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GloryToRome.Engine.Models;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Console
{
    /// <summary>
    /// Host / join a network game from the terminal client.
    ///
    /// Connects through an <see cref="IServerConnection"/>, runs the lobby
    /// via a <see cref="LobbyController"/> while a <see cref="LobbyInputPump"/>
    /// feeds it console input, and hands a started game to the
    /// <see cref="NetworkGameClient"/>.
    /// </summary>
    public sealed class OnlineFlow
    {
        private readonly TextReader                                                      _in;
        private readonly TextWriter                                                      _out;
        private readonly InputHandler                                                    _input;
        private readonly ClientConfig                                                    _config;
        private readonly Func<string, IServerConnection>                                 _connectionFactory;
        private readonly Func<LobbyController, CancellationToken, Task>                  _inputPump;

        /// <summary>
        /// Creates a new <see cref="OnlineFlow"/> instance.
        /// </summary>
        /// <param name="config">Client configuration info, including server address.</param>
        /// <param name="connectionFactory">Creates the <see cref="IServerConnection"/> for the configured server URL; production wires <see cref="SignalRServerConnection"/>, tests wire a fake.</param>
        /// <param name="inputPump">Delegate that, given the <see cref="LobbyController"/> and a cancellation handle, wires lobby/startup console input into the controller; production wires <see cref="LobbyInputPump"/>, tests wire a do-nothing delegate.</param>
        /// <param name="input">Input text stream reader. Defaults to <see cref="System.Console.In"/></param>
        /// <param name="output">Output text stream writer. Defaults to <see cref="System.Console.Out"/></param>
        public OnlineFlow(
            ClientConfig                                                                  config,
            Func<string, IServerConnection>                                               connectionFactory = null,
            Func<LobbyController, CancellationToken, Task>                                inputPump = null,
            TextReader                                                                    input = null,
            TextWriter                                                                    output = null)
        {
            _config = config;
            _in = input ?? System.Console.In;
            _out = output ?? System.Console.Out;
            _input = new InputHandler(_in, _out);
            // By default the connection is built from the configured URL only when RunOnline runs,
            // so constructing this object makes no network call.
            _connectionFactory = connectionFactory ?? ((string url) => new SignalRServerConnection(url));
            _inputPump = inputPump ?? ((LobbyController controller, CancellationToken ct) => new LobbyInputPump(controller).RunAsync(ct));
        }
        

        /// <summary>Prompt for a display name + version + game mode, ask the server to host, then run the lobby.</summary>
        public void Host()
        {
            string name = PromptName();
            GameVersion version = PromptVersion();
            bool buildingPowers = PromptGameMode();

            RunOnline(conn =>
            {
                // The final flag is always false from this client.
                CreateRoomRequest request = new CreateRoomRequest(
                    ProtocolInfo.Version,
                    name,
                    version,
                    buildingPowers,
                    false);

                CreateRoomResult result = conn.CreateRoomAsync(request).GetAwaiter().GetResult();
                if (result.Outcome != CreateRoomOutcome.Created)
                {
                    _out.WriteLine("Could not host: " + CreateMessage(result.Outcome));
                    return null;
                }

                _out.WriteLine("Room created. Share this join code: " + JoinCodeText.ForDisplay(result.JoinCode));
                // On Created the seat index and the rejoin token are treated as present; the
                // null-forgiving operators depend on the server keeping to that.
                return new EnteredRoom(result.Lobby, result.SeatIndex!.Value, result.RejoinToken!);
            });
        }

        /// <summary>Prompt for a display name + join code and join an existing room.</summary>
        public void Join()
        {
            string name = PromptName();
            string code = PromptJoinCode();

            RunOnline(conn =>
            {
                JoinRoomRequest request = new JoinRoomRequest(
                    ProtocolInfo.Version,
                    code,
                    name);

                JoinRoomResult result = conn.JoinRoomAsync(request).GetAwaiter().GetResult();
                if (result.Outcome != JoinRoomOutcome.Joined)
                {
                    _out.WriteLine("Could not join: " + JoinMessage(result.Outcome));
                    return null;
                }

                // As in Host, a Joined outcome is taken to guarantee that the seat and token
                // values are present.
                return new EnteredRoom(result.Lobby, result.SeatIndex!.Value, result.RejoinToken!);
            });
        }

        // ---- shared flow ----

        private sealed record EnteredRoom(LobbyView Lobby, int SeatIndex, string RejoinToken);

        /// <summary><para>
        /// Connects, enters a room via <paramref name="enter"/>, runs the
        /// lobby and — if the game starts — the game, then disconnects.
        /// </para><para>
        /// The lobby runs on the main thread and owns all the lobby
        /// prompts via <see cref="LobbyInputPump"/>; the post-game flow
        /// shares the same thread, so the lobby's input pump is cancelled
        /// once the lobby ends, before the console is read again.
        /// </para></summary>
        /// <param name="enter">Called with the connected <see cref="IServerConnection"/>; performs the create/join handshake and returns the entered room, or <c>null</c> to abort (the outcome has already been reported).</param>
        private void RunOnline(Func<IServerConnection, EnteredRoom> enter)
        {
            IServerConnection conn = _connectionFactory(_config.ServerUrl);
            CancellationTokenSource lobbyInputCts = new CancellationTokenSource();

            try
            {
                _out.WriteLine("Connecting to " + _config.ServerUrl + " ...");
                // Every call here blocks on the async connection API, so the whole online flow
                // runs synchronously on the calling thread.
                conn.ConnectAsync().GetAwaiter().GetResult();

                EnteredRoom entered = enter(conn);
                // A null room means the handshake failed and the reason is already printed; the
                // finally block still cancels and disposes the connection.
                if (entered is null) return;

                // The token must be set before any handler is attached, so a reconnect during the
                // lobby can already rejoin the same seat.
                conn.SetRejoinToken(entered.RejoinToken);

                // The game client is created next to the lobby controller so that both can
                // subscribe before the lobby starts running.
                var controller = new LobbyController(conn, _out, entered.Lobby, entered.SeatIndex);
                var client     = new NetworkGameClient(_in, _out);

                Action<ServerMessage> onLobbyMessage      = m => controller.PostServerMessage(m);
                Action<Exception>     onLobbyReconnecting = e => controller.PostReconnecting(e);
                Action<RejoinResult>  onLobbyRejoined     = r => controller.PostRejoined(r);
                Action<Exception>     onLobbyClosed       = e => controller.PostConnectionClosed(e);

                // Both the lobby and the game client listen from the start, so messages that
                // arrive while the game is starting already reach the client.
                conn.MessageReceived += onLobbyMessage;
                // This handler and the client's reconnect, rejoin and closed handlers are never
                // detached; they stay in place for the game and end when the connection is
                // disposed.
                conn.MessageReceived += m => client.PostServerMessage(m);
                conn.SetPromptHandler(client.PromptAsync);
                conn.Reconnecting += onLobbyReconnecting;
                conn.Rejoined += onLobbyRejoined;
                conn.Closed += onLobbyClosed;
                conn.Reconnecting += client.PostReconnecting;
                conn.Rejoined += client.PostRejoined;
                conn.Closed += client.PostConnectionClosed;


                // The returned task is not awaited; the pump runs in the background until the
                // token is cancelled.
                _inputPump(controller, lobbyInputCts.Token);

                // This blocks until the lobby ends with one of the outcomes handled by the switch
                // below.
                LobbyOutcome outcome = controller.Run();

                // Only the lobby's own delegates are removed, which is why they were kept in
                // locals; lambdas written inline could not be unsubscribed.
                conn.MessageReceived -= onLobbyMessage;
                conn.Reconnecting -= onLobbyReconnecting;
                conn.Rejoined -= onLobbyRejoined;
                conn.Closed -= onLobbyClosed;


                // The pump is cancelled before the game or the menu reads the console again, so
                // the two do not compete for input lines.
                lobbyInputCts.Cancel();

                switch (outcome)
                {
                    case GameStarted started:
                    {
                        RunGame(client, started.Sync);
                        break;
                    }
                    case RoomClosed closed:
                        // A closed room is not treated as an error; control returns to the menu
                        // and the connection is disposed.
                        _out.WriteLine($"The room closed ({closed.Reason}). Returning to the menu.");
                        break;
                    case ConnectionFailed:
                        _out.WriteLine("The connection to the server was lost and your lobby seat is gone. Rejoin with the join code.");
                        break;
                    case Left:
                        _out.WriteLine("Left the lobby.");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether while connecting, during the handshake, in the lobby or
                // during the game, ends up here, so the user sees a single message and goes back.
                _out.WriteLine("Could not reach the server: " + ex.Message);
            }
            finally
            {
                // Cancelling a second time does nothing harmful, and it covers early returns and
                // exceptions that skipped the cancel above.
                lobbyInputCts.Cancel();
                // Disposal is awaited synchronously so the connection is fully closed before
                // control returns to the menu.
                conn.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        private void RunGame(NetworkGameClient client, GameSyncMessage sync)
        {
            client.Run(sync);
            _out.WriteLine("Returning to the main menu.");
        }

        // ---- prompts ----

        private string PromptName()
        {
            while (true)
            {
                _out.Write("Your display name: ");
                // A closed input throws rather than repeating this prompt forever.
                string raw = (_in.ReadLine() ?? throw new InvalidOperationException("Input stream exhausted before a name was entered.")).Trim();
                if (raw.Length > 0) return raw;
                _out.WriteLine("Name cannot be empty.");
            }
        }

        private GameVersion PromptVersion() =>
            _input.ChooseOne(
                "Choose version:",
                new List<(string, GameVersion)>
                {
                    ("Republic (recommended for beginners)", GameVersion.Republic),
                    ("Imperium (cut-throat variant)",        GameVersion.Imperium),
                });

        private bool PromptGameMode() =>
            _input.ChooseOne(
                "Game mode:",
                new List<(string, bool)>
                {
                    ("Full game (with building powers)",        true),
                    ("Training game (no building powers)",      false),
                });

        private string PromptJoinCode()
        {
            _out.Write("Enter join code (e.g. AB3D-EF7H): ");
            // The code is not checked here; an invalid code comes back from the server as a join
            // outcome.
            return JoinCodeText.Normalise(_in.ReadLine() ?? "");
        }

        // ---- outcome text ----

        private static string CreateMessage(CreateRoomOutcome outcome)
        {
            switch (outcome)
            {
                case CreateRoomOutcome.VersionMismatch:    return "the client is out of date for this server.";
                case CreateRoomOutcome.ServerFull:         return "the server is full; try again later.";
                // Outcomes without their own text fall back to the enum name, so new values still
                // produce a message.
                default:                                   return outcome.ToString();
            }
        }

        private static string JoinMessage(JoinRoomOutcome outcome)
        {
            switch (outcome)
            {
                case JoinRoomOutcome.UnknownCode:     return "no open room has that code.";
                case JoinRoomOutcome.RoomFull:        return "that room is full.";
                case JoinRoomOutcome.GameInProgress: return "that game has already started.";
                case JoinRoomOutcome.VersionMismatch: return "the client is out of date for this server.";
                case JoinRoomOutcome.RateLimited:     return "too many attempts; wait a moment and try again.";
                default:                              return outcome.ToString();
            }
        }
    }
}
