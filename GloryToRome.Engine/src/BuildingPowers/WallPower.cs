/*
 * Defends its owner against every Legionary, whoever the attacker is.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class WallPower : IBuildingPower
{
    public CardName Building => CardName.Wall;

    /// <inheritdoc />
    public bool CanDefendLegionary(PlayerState victim, PlayerState attacker) => true;
}
