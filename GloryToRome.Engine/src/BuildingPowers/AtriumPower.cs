/*
 * Always grants the merchant deck-draw permission, regardless of which player asks.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class AtriumPower : IBuildingPower
{
    public CardName Building => CardName.Atrium;

    public bool AllowsMerchantDeckDraw(PlayerState player)
    {
        return true;
    }
}
