namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Insula: Max clientele becomes 9.
/// </summary>
public class InsulaPower : IBuildingPower
{
    /// <summary>
    /// Adds 2 to whatever value earlier powers produced, so it stacks with other clientele
    /// modifiers.
    /// </summary>
    public CardName Building => CardName.Insula;

    /// <inheritdoc />
    public int ModifyMaxClientele(PlayerState player, int currentValue) => currentValue + 2;
}
