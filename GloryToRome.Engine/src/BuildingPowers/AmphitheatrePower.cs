/*
 * When the completed structure is the Amphitheatre itself, runs one craftsman action per point of
 * the player's influence, each with a context built by a factory dequeued from the game's
 * completion-bonus queue. The loop stops early if the game ends or the queue runs dry: influence 3
 * with two queued factories gives two actions, and influence 0 gives none.
 */
using GloryToRome.Engine.Models.Actions;

namespace GloryToRome.Engine.Models.BuildingPowers;

public class AmphitheatrePower : IBuildingPower
{
    public CardName Building => CardName.Amphitheatre;
    public Role? CompletionBonusRole => Role.Craftsman;

    public void OnStructureCompleted(GameState game, PlayerState player, Structure structure)
    {
        if (structure.Name != Building) return;

        var eligibleClientsCount = player.Influence;
        var craftsman = new CraftsmanAction();

        for (int i = 0; i < eligibleClientsCount; i++)
        {
            if (game.IsGameOver) break;

            if (!game.CompletionBonusContexts.TryDequeue(out var contextFactory))
                break;

            var context = contextFactory();
            craftsman.Execute(game, player, context);
        }
    }
}
