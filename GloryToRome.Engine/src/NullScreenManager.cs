namespace GloryToRome.Engine.Models;

/// <summary>
/// Null implementation of IScreenManager. Discards all display methods.
/// Used in tests and non-console environments where screen output is not needed.
/// </summary>
public class NullScreenManager : IScreenManager
{
    /// <summary>
    /// Every member is intentionally empty so game logic can call display methods unconditionally.
    /// </summary>
    public void Clear() { }

    public void PlayerHandoff(string playerName, ActionLog log) { }

    public void ShowPlayerView(GameState game, PlayerState player, TurnPhase phase) { }

    public void ShowLegionaryResolution(LegionaryResolution resolution, PlayerState attacker, IReadOnlyList<PlayerState> allPlayers) { }

    public void ShowTurnSummary(TurnSummaryData data) { }

    public void ShowGameResult(GameResult result, GameState game) { }
}
