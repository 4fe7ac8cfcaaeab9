// Part of the stand-in game server (see Program.cs).
using GloryToRome.Engine.Models;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.GameServer;

/// <summary>
/// Plays a room's game with the engine's own classes, joined for remote seats: one EngineGameInput
/// per seat behind a PlayerRoutedGameInput, and one screen per seat behind a
/// PlayerRoutedScreenManager.
/// </summary>
public sealed class RemoteGame(Room room, RoomRegistry rooms)
{
    public void Play()
    {
        var seats = room.Seats.ToList();
        var names = seats.Select(s => s.Name).ToArray();
        var game = GameSetup.CreateGame(names, room.Settings.GameVersion,
            buildingPowersEnabled: room.Settings.BuildingPowersEnabled);
        var start = new GameStartInfo(names);
        var remotes = seats.Select((seat, index) => new RemoteSeat(seat, index, game, start, rooms)).ToList();

        // The first sync ends every seat's lobby.
        foreach (var remote in remotes)
            remote.Sync();
        var input = new PlayerRoutedGameInput(remotes.Select(r => (IGameInput)new EngineGameInput(r, new PlainLabelFormatter())).ToList());
        new GameLoop(game, new TurnManager(game), new ActionDispatcher(), input,
            new PlayerRoutedScreenManager(remotes, names)).Run();
        room.Phase = RoomPhase.Ended;
    }
}

/// <summary>
/// One seat's end of the game: each question becomes a GamePrompt for that seat, and each change
/// to what it sees a GameSyncMessage. Notices wait and go out at the top of the next prompt.
/// </summary>
public sealed class RemoteSeat(Seat seat, int playerIndex, GameState game, GameStartInfo start, RoomRegistry rooms)
    : IPlayerInputChannel, IScreenManager
{
    private TurnPhase _phase = TurnPhase.LeaderDecision;
    private readonly List<string> _notices = [];

    public void Sync(GameResult? result = null) =>
        rooms.Send(seat, new GameSyncMessage(start, PlayerViewFactory.Build(game, playerIndex, _phase),
            game.ActionLog.Events.ToList(), result));

    private PromptResponse Ask(PromptKind kind, string text, IEnumerable<string> options,
        int min = 1, int max = 1, string? skipLabel = null, bool zeroBased = false)
    {
        Sync();
        var prompt = new GamePrompt(kind, string.Join("\n", _notices.Append(text)), options.ToList(), min, max, skipLabel, zeroBased);
        _notices.Clear();
        return rooms.Ask(seat, prompt);
    }

    public void SetCurrentGame(GameState game) { }

    public T ChooseOne<T>(string prompt, List<(string label, T value)> options) =>
        options[Ask(PromptKind.Menu, prompt, options.Select(o => o.label)).Choices[0]].value;

    public T ChooseZeroBased<T>(string prompt, List<(string label, T value)> options) =>
        options[Ask(PromptKind.Menu, prompt, options.Select(o => o.label), zeroBased: true).Choices[0]].value;

    public T? ChooseOptional<T>(string prompt, List<(string label, T value)> options, string skipLabel = "Skip / Pass") where T : class =>
        Ask(PromptKind.OptionalMenu, prompt, options.Select(o => o.label), skipLabel: skipLabel).Choices is [var chosen]
            ? options[chosen].value : null;

    public List<T> ChooseMultiple<T>(string prompt, List<(string label, T value)> options, int count) =>
        ChooseMultiple(prompt, options, count, count);

    public List<T> ChooseMultiple<T>(string prompt, List<(string label, T value)> options, int min, int max) =>
        Ask(PromptKind.MultiSelect, prompt, options.Select(o => o.label), min, max).Choices.Select(i => options[i].value).ToList();

    public bool Confirm(string prompt) => Ask(PromptKind.Confirm, prompt, []).Yes;

    public void PressEnter(string message) => Ask(PromptKind.Acknowledge, message, []);

    public void Notice(string message) => _notices.Add(message);

    public void RefreshView(GameState game, PlayerState player, TurnPhase phase) => Sync();

    public void ShowPlayerView(GameState game, PlayerState player, TurnPhase phase)
    {
        _phase = phase;
        Sync();
    }

    public void PlayerHandoff(string playerName, ActionLog log) { }

    public void ShowLegionaryResolution(LegionaryResolution resolution, PlayerState attacker, IReadOnlyList<PlayerState> allPlayers) => Sync();

    public void ShowTurnSummary(TurnSummaryData data) => Sync();

    public void ShowGameResult(GameResult result, GameState game) => Sync(result);

    public void Clear() { }
}
