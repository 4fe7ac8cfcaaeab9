namespace GloryToRome.Engine.Models;

/// <summary>
/// Engine-side data for a turn summary event.
/// </summary>
public record TurnSummaryData(
    int TurnNumber,
    int LeaderIndex,
    string LeaderName,
    Role? LedRole,
    int DeckBefore,
    int DeckAfter,
    int PoolBefore,
    int PoolAfter,
    IReadOnlyList<LogEvent> Events);
