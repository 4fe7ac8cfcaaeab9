/*
 * Accepts a Rubble card on any structure, whatever its site, and permits single-action out-of-town
 * foundations for every owner.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class TowerPower : IBuildingPower
{
    public CardName Building => CardName.Tower;

    /// <inheritdoc />
    public bool CanUseMaterialForStructure(Card materialCard, Structure structure)
    {
        return materialCard.Name!.Value.GetMaterial() == Material.Rubble;
    }

    /// <inheritdoc />
    public bool AllowsSingleActionOutOfTown(PlayerState player) => true;
}
