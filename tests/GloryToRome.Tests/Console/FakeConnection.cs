/*
 * Stands in for the server connection in console tests. Each request is recorded as a short string
 * in Calls and answered at once with its settable result. The test drives incoming traffic itself:
 * Push and PushRejoined raise the matching event synchronously on the test's thread, and the
 * captured PromptHandler can be invoked to play the server asking a question.
 */
using GloryToRome.Console;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Tests.Console;

/// <summary>A server connection whose answers and pushes the test sets.</summary>
public sealed class FakeConnection : IServerConnection
{
    public CreateRoomResult CreateResult { get; set; } = new(CreateRoomOutcome.Created, "ABCD2345", 0, "token", Lobby(new SeatView(0, "Ann", true, true)));
    /// <summary>
    /// Joining answers UnknownCode until a test sets a different result.
    /// </summary>
    public JoinRoomResult JoinResult { get; set; } = new(JoinRoomOutcome.UnknownCode, null, null, null);
    public StartGameResult StartResult { get; set; } = new(StartGameOutcome.Started);
    public List<string> Calls { get; } = [];
    /// <summary>
    /// Stays null until the client code calls SetPromptHandler.
    /// </summary>
    public Func<GamePrompt, Task<PromptResponse>>? PromptHandler { get; private set; }

    public static LobbyView Lobby(params SeatView[] seats) =>
        new("ABCD2345", GloryToRome.Engine.Models.GameVersion.Republic, true, false, 5, seats, RoomPhase.Lobby);

    public event Action<ServerMessage>? MessageReceived;
    public event Action<Exception?>? Reconnecting;
    public event Action<RejoinResult>? Rejoined;
    /// <summary>
    /// No member of this class raises Reconnecting or Closed.
    /// </summary>
    public event Action<Exception?>? Closed;

    public void Push(ServerMessage message) => MessageReceived?.Invoke(message);
    public void PushRejoined(RejoinResult result) => Rejoined?.Invoke(result);

    public void SetRejoinToken(string token) => Calls.Add("token " + token);
    public void SetPromptHandler(Func<GamePrompt, Task<PromptResponse>> handler) => PromptHandler = handler;
    public Task ConnectAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task<CreateRoomResult> CreateRoomAsync(CreateRoomRequest request) { Calls.Add("create " + request.DisplayName); return Task.FromResult(CreateResult); }
    public Task<JoinRoomResult> JoinRoomAsync(JoinRoomRequest request) { Calls.Add("join " + request.JoinCode); return Task.FromResult(JoinResult); }
    public Task<StartGameResult> StartGameAsync() { Calls.Add("start"); return Task.FromResult(StartResult); }
    public Task LeaveRoomAsync() { Calls.Add("leave"); return Task.CompletedTask; }
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
