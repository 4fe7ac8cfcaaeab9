/*
 * Always grants the architect pool-material permission; the player argument is ignored.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class ArchwayPower : IBuildingPower
{
    public CardName Building => CardName.Archway;

    public bool AllowsArchitectPoolMaterial(PlayerState player)
    {
        return true;
    }
}
