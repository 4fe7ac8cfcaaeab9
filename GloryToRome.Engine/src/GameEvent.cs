namespace GloryToRome.Engine.Models;

// ---------------------------------------------------------------------------
// LogEvent — typed event log records.
//
// Subtypes carry only the data that varies per event (indices, names, card
// names, materials); no descriptive message string is stored on the record.
// ---------------------------------------------------------------------------

public sealed record BarHireForgoneEvent(int PlayerIndex, string PlayerName) : LogEvent;

public sealed record MaterialGatheredEvent(
    int PlayerIndex,
    string PlayerName,
    Material Material,
    CardName Card) : LogEvent;

/// <summary>
/// Fields match MaterialGatheredEvent, so only the record type marks a gather from hand.
/// </summary>
public sealed record MaterialGatheredFromHandEvent(
    int PlayerIndex,
    string PlayerName,
    Material Material,
    CardName Card) : LogEvent;

public sealed record MaterialSoldEvent(
    int PlayerIndex,
    string PlayerName,
    Material Material) : LogEvent;

/// <summary>
/// Only the player is recorded, with no material, unlike VaultedFromHandEvent.
/// </summary>
public sealed record VaultedFromDeckEvent(int PlayerIndex, string PlayerName) : LogEvent;

public sealed record VaultedFromHandEvent(
    int PlayerIndex,
    string PlayerName,
    Material Material) : LogEvent;

public sealed record FoundationLaidEvent(
    int PlayerIndex,
    string PlayerName,
    CardName Building,
    Material SiteMaterial) : LogEvent;

/// <summary>
/// No site material is stored here, unlike FoundationLaidEvent; SingleAction is the only extra
/// detail.
/// </summary>
public sealed record OutOfTownFoundationLaidEvent(
    int PlayerIndex,
    string PlayerName,
    CardName Building,
    bool SingleAction) : LogEvent;
