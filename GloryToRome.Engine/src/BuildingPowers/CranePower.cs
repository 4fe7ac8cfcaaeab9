/*
 * Always grants the architect any-card permission, which TurnManager passes to the lead and follow
 * validators.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class CranePower : IBuildingPower
{
    public CardName Building => CardName.Crane;

    public bool AllowsAnyCardForArchitect(PlayerState player)
    {
        return true;
    }
}
