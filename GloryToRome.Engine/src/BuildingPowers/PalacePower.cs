namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Palace: +1 card from the Palace card per action. Allows playing up to 3 cards.
/// </summary>
public class PalacePower : IBuildingPower
{
    /// <summary>
    /// Adds the extra Palace cards to every role's action count, whatever the role.
    /// </summary>
    public CardName Building => CardName.Palace;

    /// <inheritdoc />
    public bool AllowsPalaceMultiCardPlay(PlayerState player) => true;

    /// <inheritdoc />
    public int ModifyActionCount(PlayerState player, Role role, int currentValue)
        => currentValue + player.PalaceExtraCards;
}
