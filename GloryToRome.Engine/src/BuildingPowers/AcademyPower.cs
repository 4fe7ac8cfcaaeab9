/*
 * When a player's craftsman action is reported, adds their index to the game's craftsman-acted
 * indices, which TurnManager.StartTurn clears.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class AcademyPower : IBuildingPower
{
    public CardName Building => CardName.Academy;

    public void OnCraftsmanAction(GameState game, PlayerState player)
    {
        game.CraftsmanActedPlayerIndices.Add(player.PlayerIndex);
    }
}
