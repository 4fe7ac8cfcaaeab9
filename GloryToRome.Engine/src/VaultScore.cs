/*
 * Record pairing a vault's total value with counts per material.
 */
namespace GloryToRome.Engine.Models;

public record VaultScore
{
    public int TotalValue { get; init; }
    /// <summary>
    /// Starts as an empty dictionary when no initializer sets it.
    /// </summary>
    public IReadOnlyDictionary<Material, int> MaterialCounts { get; init; } =
        new Dictionary<Material, int>();
}
