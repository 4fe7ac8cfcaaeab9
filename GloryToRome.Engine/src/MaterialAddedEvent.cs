
namespace GloryToRome.Engine.Models;

/// <summary>Raised when a material card is added to a player's structure.</summary>
public sealed record MaterialAddedEvent(
    int PlayerIndex,
    string PlayerName,
    Material Material,
    CardName MaterialCard,
    CardName Structure,
    bool ViaScriptorium) : LogEvent;
