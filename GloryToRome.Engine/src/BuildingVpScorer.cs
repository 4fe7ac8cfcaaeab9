/*
 * Adds up bonus victory points from a player's completed structures. Each structure whose name has
 * an entry in the lookup table contributes whatever its provider computes, and a training game
 * scores no bonus at all.
 */
namespace GloryToRome.Engine.Models;

public static class BuildingVpScorer
{
    private static readonly Dictionary<CardName, IBuildingVpBonus> Bonuses = new()
    {
        [CardName.Statue] = new StatueBonus(),
        [CardName.Wall] = new WallBonus()
    };

    public static int Calculate(PlayerState player, GameState game, bool isTrainingGame)
    {
        if (isTrainingGame)
        {
            return 0;
        }

        int bonus = 0;

        foreach (var structure in player.GetCompletedStructures())
        {
            if (Bonuses.TryGetValue(structure.Name, out var bonusProvider))
            {
                bonus += bonusProvider.GetBonusVp(player, game);
            }
        }

        return bonus;
    }

    private sealed class StatueBonus : IBuildingVpBonus
    {
        public int GetBonusVp(PlayerState player, GameState game) => 3;
    }

    private sealed class WallBonus : IBuildingVpBonus
    {
        /// <summary>
        /// Integer division rounds down, so a stockpile of 5 gives 2 VP.
        /// </summary>
        public int GetBonusVp(PlayerState player, GameState game) => player.Stockpile.Count / 2;
    }
}
