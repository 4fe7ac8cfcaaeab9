/*
 * Only the Statue's own foundation may take any site material. Only Marble cards placed on the
 * Statue itself are accepted; every other card or structure is refused.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class StatuePower : IBuildingPower
{
    public CardName Building => CardName.Statue;

    /// <inheritdoc />
    public bool AllowsAnySiteMaterial(PlayerState player, CardName foundationName)
    {
        return foundationName == CardName.Statue;
    }

    /// <inheritdoc />
    public bool AllowsMaterialOnSelf(Card materialCard, Structure structure)
    {
        if (structure.Name != CardName.Statue)
            return false;

        return materialCard.Name!.Value.GetMaterial() == Material.Marble;
    }
}
