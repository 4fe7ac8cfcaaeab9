/*
 * Records that describe what happened in a game, for a game log: a base log event and the details
 * of how a legionary demand was resolved. System.Text.Json writes the concrete event type in a
 * "$type" property and reads it back from that name, so each subtype needs a matching attribute.
 */
using System.Text.Json.Serialization;

namespace GloryToRome.Engine.Models;

/// <summary>
/// Splits the resolution into results from the shared pool and results from other players, kept as
/// separate lists.
/// </summary>
public record LegionaryResolution(
    IReadOnlyList<Material> Demands,
    bool TargetAllOpponents,
    IReadOnlyList<PoolLegionaryResult> PoolResults,
    IReadOnlyList<NeighborLegionaryResult> NeighborResults);

/// <summary>
/// One entry per material checked in the pool; Taken records whether it was taken.
/// </summary>
public record PoolLegionaryResult(Material Material, bool Taken);

/// <summary>
/// ProtectedBy is nullable and may name the source of protection.
/// </summary>
public record NeighborLegionaryResult(
    int PlayerIndex,
    string PlayerName,
    bool Protected,
    string? ProtectedBy,
    IReadOnlyList<Material> HandSurrendered,
    IReadOnlyList<Material> StockpileSurrendered);

[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(LeadEvent), "lead")]
[JsonDerivedType(typeof(FollowEvent), "follow")]
[JsonDerivedType(typeof(ThinkerEvent), "thinker")]
[JsonDerivedType(typeof(LegionaryDemandEvent), "legionaryDemand")]
[JsonDerivedType(typeof(GameOverEvent), "gameOver")]
[JsonDerivedType(typeof(ClientHiredEvent), "clientHired")]
[JsonDerivedType(typeof(ClientHiredFromHandEvent), "clientHiredFromHand")]
[JsonDerivedType(typeof(ClientHiredFromDeckEvent), "clientHiredFromDeck")]
[JsonDerivedType(typeof(BarHireForgoneEvent), "barHireForgone")]
[JsonDerivedType(typeof(MaterialGatheredEvent), "materialGathered")]
[JsonDerivedType(typeof(MaterialGatheredFromHandEvent), "materialGatheredFromHand")]
[JsonDerivedType(typeof(MaterialSoldEvent), "materialSold")]
[JsonDerivedType(typeof(VaultedFromDeckEvent), "vaultedFromDeck")]
[JsonDerivedType(typeof(VaultedFromHandEvent), "vaultedFromHand")]
[JsonDerivedType(typeof(FoundationLaidEvent), "foundationLaid")]
[JsonDerivedType(typeof(OutOfTownFoundationLaidEvent), "outOfTownFoundationLaid")]
[JsonDerivedType(typeof(MaterialAddedEvent), "materialAdded")]
[JsonDerivedType(typeof(StructureCompletedEvent), "structureCompleted")]
public abstract partial record LogEvent
{
    /// <summary>
    /// Init-only, so a turn number can be set only when an event is created.
    /// </summary>
    public int Turn { get; init; }
}
