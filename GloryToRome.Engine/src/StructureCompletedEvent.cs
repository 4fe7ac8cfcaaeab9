
namespace GloryToRome.Engine.Models;

/// <summary>Raised when a player constructs a structure, gaining influence.</summary>
public sealed record StructureCompletedEvent(
    int PlayerIndex,
    string PlayerName,
    CardName Structure,
    int InfluenceGain) : LogEvent;
