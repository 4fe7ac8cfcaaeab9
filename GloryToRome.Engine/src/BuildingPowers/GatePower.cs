namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Gate: On a Marble foundation, acts as a site (terrain). Influence on completion.
/// </summary>
public class GatePower : IBuildingPower
{
    /// <summary>
    /// Always answers true; the Marble-foundation condition is checked by the caller.
    /// </summary>
    public CardName Building => CardName.Gate;

    /// <inheritdoc />
    public bool ActivatesOnMarbleFoundation(PlayerState player) => true;
}
