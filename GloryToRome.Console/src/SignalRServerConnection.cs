/*
 * Wraps a SignalR hub connection for the client. Room calls map to named hub methods, and pushed
 * "Server" messages and "Prompt" requests are forwarded to the caller. After each automatic
 * reconnect, the saved token is sent to rejoin and the outcome is raised as Rejoined.
 */
using GloryToRome.Engine.Protocol;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace GloryToRome.Console;

public sealed class SignalRServerConnection : IServerConnection
{
	private readonly HubConnection _connection;
	/// <summary>
	/// Holds the prompt handler as a task, so prompts that arrive before SetPromptHandler wait for
	/// it instead of failing; continuations run asynchronously, not inline in the setter.
	/// </summary>
	private readonly TaskCompletionSource<Func<GamePrompt, Task<PromptResponse>>> _promptHandler = new(TaskCreationOptions.RunContinuationsAsynchronously);
	/// <summary>
	/// Volatile because the Reconnected callback reads it on a connection thread while it may be
	/// set from another.
	/// </summary>
	private volatile string? _rejoinToken;
	/// <summary>
	/// One wait per reconnect attempt, so there are at most eight attempts; once they are used up
	/// the connection closes and Closed is raised.
	/// </summary>
	private static readonly TimeSpan[] ReconnectDelays =
	[
		TimeSpan.Zero,
		TimeSpan.FromSeconds(2),
		TimeSpan.FromSeconds(5),
		TimeSpan.FromSeconds(10),
		TimeSpan.FromSeconds(15),
		TimeSpan.FromSeconds(30),
		TimeSpan.FromSeconds(30),
		TimeSpan.FromSeconds(60),
	];

	public SignalRServerConnection(string hubUrl)
	{
		_connection = new HubConnectionBuilder()
			.WithUrl(hubUrl)
			.WithAutomaticReconnect(ReconnectDelays)
			.AddJsonProtocol(options => options.PayloadSerializerOptions = WireJson.Options)
			.Build();
		_connection.On<ServerMessage>("Server", message => MessageReceived?.Invoke(message));
		_connection.On<GamePrompt, PromptResponse>("Prompt", async prompt => await (await _promptHandler.Task).Invoke(prompt));
		_connection.Reconnecting += error =>
		{
			Reconnecting?.Invoke(error);
			return Task.CompletedTask;
		};
		_connection.Reconnected += async _ =>
		{
			RejoinResult result;
			// Read once so that a concurrent SetRejoinToken cannot change the token between the
			// null check and the call.
			var token = _rejoinToken;
			if (token is null)
			{
				result = new RejoinResult(RejoinOutcome.UnknownToken, null, null);
			}
			else
			{
				try
				{
					result = await _connection.InvokeAsync<RejoinResult>("Rejoin", new RejoinRequest(ProtocolInfo.Version, token));
				}
				catch
				{
					// A failed rejoin call is reported as an invalid rejoin, as when no token was saved.
					result = new RejoinResult(RejoinOutcome.UnknownToken, null, null);
				}
			}

			Rejoined?.Invoke(result);
		};
		_connection.Closed += error =>
		{
			Closed?.Invoke(error);
			return Task.CompletedTask;
		};
	}

	public event Action<ServerMessage>? MessageReceived;
	public event Action<Exception?>? Reconnecting;
	public event Action<RejoinResult>? Rejoined;
	public event Action<Exception?>? Closed;

	public void SetRejoinToken(string token) => _rejoinToken = token;

	/// <summary>
	/// Only the first handler counts; later calls are ignored because the task is already
	/// completed.
	/// </summary>
	public void SetPromptHandler(Func<GamePrompt, Task<PromptResponse>> handler) => _promptHandler.TrySetResult(handler);

	public Task ConnectAsync(CancellationToken cancellationToken = default) => _connection.StartAsync(cancellationToken);

	public Task<CreateRoomResult> CreateRoomAsync(CreateRoomRequest request) => _connection.InvokeAsync<CreateRoomResult>("CreateRoom", request);
	public Task<JoinRoomResult> JoinRoomAsync(JoinRoomRequest request) => _connection.InvokeAsync<JoinRoomResult>("JoinRoom", request);
	public Task<StartGameResult> StartGameAsync() => _connection.InvokeAsync<StartGameResult>("StartGame");
	public Task LeaveRoomAsync() => _connection.InvokeAsync("LeaveRoom");

	public async ValueTask DisposeAsync() => await _connection.DisposeAsync();
}
