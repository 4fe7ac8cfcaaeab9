/*
 * Completing the Foundry grants up to one Laborer action per point of influence, each built from
 * the next queued completion-bonus context factory.
 */
using GloryToRome.Engine.Models.Actions;

namespace GloryToRome.Engine.Models.BuildingPowers;

public class FoundryPower : IBuildingPower
{
    public CardName Building => CardName.Foundry;

    public Role? CompletionBonusRole => Role.Laborer;

    /// <inheritdoc />
    public void OnStructureCompleted(GameState game, PlayerState player, Structure structure)
    {
        if (structure.Name != Building)
            return;

        // Influence is read once up front. The loop stops early when the game ends or the queue
        // runs dry.
        var bonusActions = player.Influence;
        var worker = new LaborerAction();
        for (int i = 0; i < bonusActions; i++)
        {
            if (game.IsGameOver)
                break;
            if (!game.CompletionBonusContexts.TryDequeue(out var contextFactory))
                break;
            worker.Execute(game, player, contextFactory());
        }
    }
}
