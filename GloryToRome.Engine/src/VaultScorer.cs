/*
 * Groups the vault's cards by material and adds up, for each material, its card count times that
 * material's value. It returns the total together with the per-material counts; an empty vault
 * scores 0 with no counts.
 */
using System.Linq;

namespace GloryToRome.Engine.Models;

public static class VaultScorer
{
    public static VaultScore Calculate(IReadOnlyList<Card> vault)
    {
        var materialCounts = vault
            .GroupBy(c => c.Name!.Value.GetMaterial())
            .ToDictionary(g => g.Key, g => g.Count());

        int totalValue = materialCounts.Sum(kvp => kvp.Value * kvp.Key.GetValue());

        return new VaultScore
        {
            TotalValue = totalValue,
            MaterialCounts = materialCounts
        };
    }
}
