/*
 * Doubles whatever clientele limit it is given (3 becomes 6) and always permits hiring patron
 * clients from hand.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class AqueductPower : IBuildingPower
{
    public CardName Building => CardName.Aqueduct;

    public int ScaleMaxClientele(PlayerState player, int currentValue)
    {
        return currentValue * 2;
    }

    public bool AllowsPatronHandHire(PlayerState player)
    {
        return true;
    }
}
