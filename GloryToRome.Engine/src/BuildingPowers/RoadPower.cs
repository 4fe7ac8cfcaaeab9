namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Road: any material card can be added to a Stone structure.
/// </summary>
public class RoadPower : IBuildingPower
{
    public CardName Building => CardName.Road;

    /// <inheritdoc />
    public bool CanUseMaterialForStructure(Card materialCard, Structure structure)
    {
        // Allows any card only on Stone-site structures; other sites fall back to normal matching.
        return structure.SiteMaterial == Material.Stone;
    }
}
