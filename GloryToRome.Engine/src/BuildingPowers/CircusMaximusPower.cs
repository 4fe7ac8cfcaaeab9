/*
 * If the player has any camp cards, adds their recorded client count for the role to the action
 * count, so 3 actions with 2 clients gives 5. A role with no entry adds 0, and an empty camp
 * leaves the count unchanged.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class CircusMaximusPower : IBuildingPower
{
    public CardName Building => CardName.CircusMaximus;

    public int ModifyActionCount(PlayerState player, Role role, int currentValue)
    {
        if (player.CampCards.Count == 0)
            return currentValue;

        int clientsAtStart = player.ActionClientCounts.GetValueOrDefault(role);

        return currentValue + clientsAtStart;
    }
}
