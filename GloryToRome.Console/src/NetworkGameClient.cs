using System.Collections.Concurrent;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Console;

/// <summary>
/// The game screen of an online game. As in <see cref="LobbyController"/>, the Post methods and
/// <see cref="PromptAsync"/> only queue; <see cref="Run"/> handles the queue on its own thread
/// until the result arrives or the connection is lost.
/// </summary>
public sealed class NetworkGameClient
{
    private readonly TextWriter _out;
    private readonly InputHandler _input;
    private readonly BlockingCollection<LobbyEvent> _events = new();
    /// <summary>The latest sync for this seat; changed only on the thread inside Run.</summary>
    private GameSyncMessage? _latest;

    private sealed record PromptEvent(GamePrompt Prompt, TaskCompletionSource<PromptResponse> Answer) : LobbyEvent;

    public NetworkGameClient(TextReader input, TextWriter output)
    {
        _out = output;
        _input = new InputHandler(input, output) { HelpAction = () => HelpReference.ShowHelp(input, output) };
    }

    public void PostServerMessage(ServerMessage message) =>
        _events.Add(new ServerMessageEvent(message));

    public void PostReconnecting(Exception? error) =>
        _events.Add(new LobbyReconnectingEvent());

    public void PostRejoined(RejoinResult result) =>
        _events.Add(new LobbyRejoinedEvent(result));

    public void PostConnectionClosed(Exception? error) =>
        _events.Add(new LobbyConnectionClosedEvent());

    /// <summary>
    /// Completes once Run has asked the player; the server waits on it for the answer.
    /// </summary>
    public Task<PromptResponse> PromptAsync(GamePrompt prompt)
    {
        var answer = new TaskCompletionSource<PromptResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        _events.Add(new PromptEvent(prompt, answer));
        return answer.Task;
    }

    /// <summary>
    /// Blocks until the game's result has been shown, a rejoin fails or the connection closes.
    /// </summary>
    public void Run(GameSyncMessage sync)
    {
        if (Show(sync)) return;
        DrawBoard();

        foreach (var evt in _events.GetConsumingEnumerable())
        {
            switch (evt)
            {
                case ServerMessageEvent { Message: GameSyncMessage next }:
                    if (Show(next)) return;
                    break;

                case PromptEvent { Prompt: var prompt, Answer: var answer }:
                    DrawBoard();
                    answer.TrySetResult(Ask(prompt));
                    break;

                case LobbyReconnectingEvent:
                    _out.WriteLine("    Connection lost - reconnecting...");
                    break;

                case LobbyRejoinedEvent { Result.Outcome: RejoinOutcome.Rejoined }:
                    _out.WriteLine("    Reconnected.");
                    break;

                case LobbyRejoinedEvent:
                    _out.WriteLine("    Could not rejoin the game.");
                    return;

                case LobbyConnectionClosedEvent:
                    _out.WriteLine("    The connection to the server was lost.");
                    return;
            }
        }
    }

    /// <summary>Keeps the sync as the latest board; returns true once it carries the result.</summary>
    private bool Show(GameSyncMessage sync)
    {
        _latest = sync;
        if (sync.Result is null) return false;
        GameResultRenderer.Render(sync.Result, sync.Start, sync.View, _out);
        return true;
    }

    private void DrawBoard()
    {
        GameRenderer.RenderPublicState(_latest!.View, _latest.Log, _out);
        GameRenderer.RenderPlayerView(_latest.View, _out);
    }

    private PromptResponse Ask(GamePrompt prompt)
    {
        var options = prompt.Options.Select((label, index) => (label, index)).ToList();
        return prompt.Kind switch
        {
            PromptKind.Menu => new([prompt.ZeroBased
                ? _input.ChooseZeroBased(prompt.Text, options)
                : _input.ChooseOne(prompt.Text, options)]),
            PromptKind.OptionalMenu => new(_input.ChooseOptional(prompt.Text,
                options.Select(o => (o.label, (object)o.index)).ToList(),
                prompt.SkipLabel ?? "Skip / Pass") is int chosen ? [chosen] : []),
            PromptKind.MultiSelect => new(_input.ChooseMultiple(prompt.Text, options, prompt.Min, prompt.Max)),
            PromptKind.Confirm => new([], _input.Confirm(prompt.Text)),
            _ => Acknowledge(prompt.Text),
        };
    }

    private PromptResponse Acknowledge(string text)
    {
        _input.PressEnter(text);
        return new([]);
    }
}
