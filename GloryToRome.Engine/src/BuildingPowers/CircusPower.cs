/*
 * Always grants the reduced petition-count permission, which TurnManager passes to the validator
 * for leads and follows.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class CircusPower : IBuildingPower
{
    public CardName Building => CardName.Circus;

    public bool AllowsReducedPetitionCount(PlayerState player)
    {
        return true;
    }
}
