using System.Linq;

namespace GloryToRome.Engine.Models;

/// <summary>
/// Routes IScreenManager calls to per-seat IScreenManager instances.
/// Allows different interactive instances (each representing a different player)
/// to display information to their respective player with private information,
/// while seats that share an instance receive broadcast output only once.
/// </summary>
public sealed class PlayerRoutedScreenManager : IScreenManager
{
    private readonly IReadOnlyList<IScreenManager> _byPlayer;
    private readonly IReadOnlyList<string> _seatNames;
    private readonly IReadOnlyList<IScreenManager> _distinct;

    public PlayerRoutedScreenManager(IReadOnlyList<IScreenManager> byPlayer, IReadOnlyList<string> seatNames)
    {
        if (byPlayer == null || byPlayer.Count == 0)
            throw new ArgumentException("At least one screen manager is required.", nameof(byPlayer));
        // Seat names are matched by position to screen managers, so the counts must be equal.
        if (seatNames == null || seatNames.Count != byPlayer.Count)
            throw new ArgumentException("One seat name is required per screen manager.", nameof(seatNames));

        _byPlayer = byPlayer;
        _seatNames = seatNames;
        // Distinct uses reference equality unless the manager overrides Equals, so seats that
        // share one instance collapse to one entry and broadcasts reach it once.
        _distinct = byPlayer.Distinct().ToList();
    }

    /// <summary>
    /// Returns a router that serves the same screen manager to every seat — for GUIs and
    /// other implementations that behave identically regardless of who is asking.
    /// </summary>
    public static PlayerRoutedScreenManager Shared(IScreenManager shared, IReadOnlyList<string> seatNames)
        => new(Enumerable.Repeat(shared, seatNames.Count).ToList(), seatNames);

    /// <summary>
    /// Clear is broadcast to each distinct manager, so a shared screen is cleared once.
    /// </summary>
    public void Clear()
    {
        foreach (var sm in _distinct)
        {
            sm.Clear();
        }
    }

    /// <summary>
    /// The first seat whose name matches is notified; duplicate names reach only the earliest seat,
    /// and an unknown name is silently ignored.
    /// </summary>
    public void PlayerHandoff(string playerName, ActionLog log)
    {
        for (int i = 0; i < _seatNames.Count; i++)
        {
            if (_seatNames[i] == playerName)
            {
                _byPlayer[i].PlayerHandoff(playerName, log);
                return;
            }
        }
    }

    /// <summary>
    /// A player's view holds private information, so it goes only to that player's own seat.
    /// </summary>
    public void ShowPlayerView(GameState game, PlayerState player, TurnPhase phase)
    {
        _byPlayer[player.PlayerIndex].ShowPlayerView(game, player, phase);
    }

    public void ShowLegionaryResolution(
        LegionaryResolution resolution, PlayerState attacker, IReadOnlyList<PlayerState> allPlayers)
    {
        foreach (var sm in _distinct)
        {
            sm.ShowLegionaryResolution(resolution, attacker, allPlayers);
        }
    }

    public void ShowTurnSummary(TurnSummaryData data)
    {
        foreach (var sm in _distinct)
        {
            sm.ShowTurnSummary(data);
        }
    }

    public void ShowGameResult(GameResult result, GameState game)
    {
        foreach (var sm in _distinct)
        {
            sm.ShowGameResult(result, game);
        }
    }
}
