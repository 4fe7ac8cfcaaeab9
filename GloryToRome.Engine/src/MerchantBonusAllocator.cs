namespace GloryToRome.Engine.Models;

/// <summary>
/// Static allocator for Merchant bonus per material.
/// Maintains no state, fully deterministic from player scores.
/// </summary>
public static class MerchantBonusAllocator
{
    /// <summary>
    /// Allocate Merchant's bonus per material.
    /// For each material type, find which player has the most of that material across all
    /// vaults. A single player with a strict majority wins;
    /// multi-way tie or all-zero produces no bonus.
    /// Returns null winner player index if no single player wins that material.
    /// </summary>
    /// <param name="playerScores">Immutable scores for all players.</param>
    /// <returns>Dictionary mapping each Material to either a winning player index or null (no bonus).</returns>
    public static Dictionary<Material, int?> Allocate(
        IReadOnlyDictionary<int, VaultScore> playerScores)
    {
        // Every Material gets a key, even when no one wins it, so callers can index without
        // checking presence.
        var bonuses = new Dictionary<Material, int?>();

        foreach (Material material in Enum.GetValues<Material>())
        {
            bonuses[material] = GetWinner(playerScores, material);
        }

        return bonuses;
    }

    /// <summary>
    /// Find which player has the most of a specific material across all vaults.
    /// Returns null if tie for first or all players have 0 of that material.
    /// </summary>
    /// <param name="playerScores">Immutable scores for all players.</param>
    /// <param name="material">The material to evaluate.</param>
    /// <returns>Player index of the material leader, or null if tied/none.</returns>
    public static int? GetWinner(
        IReadOnlyDictionary<int, VaultScore> playerScores,
        Material material)
    {
        // Starting at zero means a player with none of the material can never become leader;
        // all-zero input yields null.
        int maxCount = 0;
        int? leader = null;
        bool tie = false;

        foreach (var (playerIndex, score) in playerScores)
        {
            int count = score.MaterialCounts.GetValueOrDefault(material, 0);

            // A strictly higher count clears any earlier tie, e.g. counts 2, 2, 3 give the third
            // player the bonus.
            if (count > maxCount)
            {
                maxCount = count;
                leader = playerIndex;
                tie = false;
            }
            else if (count == maxCount && count > 0)
            {
                tie = true;
            }
        }

        // Empty playerScores also yields null.
        return tie ? null : leader;
    }
}
