/*
 * Answers yes for every player when asked whether a Craftsman may draw from the deck.
 */
using GloryToRome.Engine.Models.Actions;

namespace GloryToRome.Engine.Models.BuildingPowers;

public class FountainPower : IBuildingPower
{
    public CardName Building => CardName.Fountain;

    /// <inheritdoc />
    public bool AllowsCraftsmanDeckDraw(PlayerState player) => true;
}
