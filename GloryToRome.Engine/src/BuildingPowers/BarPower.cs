/*
 * Always grants the patron deck-draw permission, regardless of which player asks.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class BarPower : IBuildingPower
{
    public CardName Building => CardName.Bar;

    public bool AllowsPatronDeckDraw(PlayerState player)
    {
        return true;
    }
}
