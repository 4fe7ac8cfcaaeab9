/*
 * Contract returning an integer bonus for a player, given the game state.
 */
namespace GloryToRome.Engine.Models;

public interface IBuildingVpBonus
{
    int GetBonusVp(PlayerState player, GameState game);
}
