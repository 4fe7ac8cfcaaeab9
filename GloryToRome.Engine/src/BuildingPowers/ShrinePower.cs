/*
 * Raises the hand refill size by two over whatever value it receives.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class ShrinePower : IBuildingPower
{
    public CardName Building => CardName.Shrine;

    /// <inheritdoc />
    public int ModifyHandRefillSize(PlayerState player, int currentValue) => currentValue + 2;
}
