/*
 * Defines the client's link to a game server. It connects first, then creates, joins, starts or
 * leaves rooms, while server messages, prompts and reconnect events arrive through events and a
 * handler.
 */
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Console;

public interface IServerConnection : IAsyncDisposable
{
	event Action<ServerMessage>? MessageReceived;
	event Action<Exception?>? Reconnecting;
	event Action<RejoinResult>? Rejoined;
	event Action<Exception?>? Closed;
	void SetRejoinToken(string token);
	void SetPromptHandler(Func<GamePrompt, Task<PromptResponse>> handler);
	Task ConnectAsync(CancellationToken cancellationToken = default);
	Task<CreateRoomResult> CreateRoomAsync(CreateRoomRequest request);
	Task<JoinRoomResult> JoinRoomAsync(JoinRoomRequest request);
	Task<StartGameResult> StartGameAsync();
	Task LeaveRoomAsync();
}
