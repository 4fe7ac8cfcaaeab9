/*
 * Raises the hand refill size by four over whatever value it receives.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class TemplePower : IBuildingPower
{
    public CardName Building => CardName.Temple;

    /// <inheritdoc />
    public int ModifyHandRefillSize(PlayerState player, int currentValue) => currentValue + 4;
}
