namespace GloryToRome.Engine.Models;

/// <summary>
/// The game's structured log: every event in the order it happened, each stamped with its turn.
/// </summary>
public class ActionLog
{
    private readonly List<LogEvent> _events = [];

    public IReadOnlyList<LogEvent> Events => _events;

    public void Add(int turn, LogEvent e) => _events.Add(e with { Turn = turn });

    public IReadOnlyList<LogEvent> GetTurnEvents(int turn) => _events.Where(e => e.Turn == turn).ToList();
}
