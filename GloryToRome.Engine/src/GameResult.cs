namespace GloryToRome.Engine.Models;

/// <summary>
/// The outcome of a finished game. PlayerScores is empty when the game ended with an instant winner.
/// </summary>
public record GameResult
{
    public IReadOnlyList<PlayerScore> PlayerScores { get; init; } = [];
    public int WinnerIndex { get; init; }
    public bool IsTiebreak { get; init; }
    public GameEndReason EndReason { get; init; }
}
