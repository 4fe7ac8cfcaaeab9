namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Villa: When the acting player uses an Architect action to add material to ANY structure,
/// the structure is immediately completed (regardless of material count or color match).
/// </summary>
public class VillaPower : IBuildingPower
{
    public CardName Building => CardName.Villa;

    /// <inheritdoc />
    public bool ForcesCompletionOnArchitectMaterial(PlayerState player, Structure structure) => true;
}
