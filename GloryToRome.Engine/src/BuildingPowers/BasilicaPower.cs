/*
 * Always grants the merchant hand-to-vault permission, ignoring the player argument.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class BasilicaPower : IBuildingPower
{
    public CardName Building => CardName.Basilica;

    public bool AllowsMerchantHandVault(PlayerState player)
    {
        return true;
    }
}
