namespace GloryToRome.Engine.Models;

public interface IScreenManager
{
    /// <summary>
    /// Called when the turn passes between players on a shared screen, before the next player's
    /// view is shown.
    /// </summary>
    void PlayerHandoff(string playerName, ActionLog log);

    void ShowPlayerView(
        GameState game,
        PlayerState player,
        TurnPhase phase);

    void ShowLegionaryResolution(
        LegionaryResolution resolution,
        PlayerState attacker,
        IReadOnlyList<PlayerState> allPlayers);

    void ShowGameResult(
        GameResult result,
        GameState game);

    /// <summary>
    /// Renders a summary screen describing everything that happened between
    /// the previous player's cleanup and the current player's LEAD selection.
    /// Default: no-op (most implementations skip this).
    /// </summary>
    void ShowTurnSummary(TurnSummaryData data) { }

    void Clear();
}
