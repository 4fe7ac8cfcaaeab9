/*
 * Completing the Garden grants up to one Patron action per point of influence, each built from the
 * next queued completion-bonus factory.
 */
using GloryToRome.Engine.Models.Actions;

namespace GloryToRome.Engine.Models.BuildingPowers;

public class GardenPower : IBuildingPower
{
    public CardName Building => CardName.Garden;

    public Role? CompletionBonusRole => Role.Patron;

    /// <inheritdoc />
    public void OnStructureCompleted(GameState game, PlayerState player, Structure structure)
    {
        if (structure.Name != Building)
            return;

        // Read once before the loop, which also stops on game over or an empty queue.
        var bonusActions = player.Influence;
        var patron = new PatronAction();
        for (int i = 0; i < bonusActions; i++)
        {
            if (game.IsGameOver)
                break;
            if (!game.CompletionBonusContexts.TryDequeue(out var contextFactory))
                break;
            patron.Execute(game, player, contextFactory());
        }
    }
}
