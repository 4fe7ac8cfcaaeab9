/*
 * Always grants the laborer hand-to-stockpile permission, ignoring the player argument passed.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class DockPower : IBuildingPower
{
    public CardName Building => CardName.Dock;

    public bool AllowsLaborerHandStockpile(PlayerState player)
    {
        return true;
    }
}
