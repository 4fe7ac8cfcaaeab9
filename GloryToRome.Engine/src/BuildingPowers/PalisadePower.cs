namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Palisade: defends the player against Legionaries, unless the attacker
/// has a completed Bridge.
/// </summary>
public class PalisadePower : IBuildingPower
{
    /// <summary>
    /// Defence depends only on the attacker's Bridge; the victim is not inspected.
    /// </summary>
    public CardName Building => CardName.Palisade;

    /// <inheritdoc />
    public bool CanDefendLegionary(PlayerState victim, PlayerState attacker)
        => !attacker.HasCompletedStructure(CardName.Bridge);
}
