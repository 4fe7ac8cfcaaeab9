/*
 * Always grants both legionary permissions, demanding from all opponents and from the stockpile,
 * whatever player attacks.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class BridgePower : IBuildingPower
{
    public CardName Building => CardName.Bridge;

    public bool CanDemandAllOpponents(PlayerState attacker)
    {
        return true;
    }

    public bool CanDemandFromStockpile(PlayerState attacker)
    {
        return true;
    }
}
