namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Market: Vault size becomes 9.
/// </summary>
public class MarketPower : IBuildingPower
{
    /// <summary>
    /// Adds 2 on top of the current vault size, stacking with other modifiers.
    /// </summary>
    public CardName Building => CardName.Market;

    /// <inheritdoc />
    public int ModifyMaxVault(PlayerState player, int currentValue) => currentValue + 2;
}
