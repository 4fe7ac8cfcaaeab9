/*
 * Completing the School grants up to one bonus Thinker per point of influence, read once, each
 * from the next queued completion-bonus context.
 */
using GloryToRome.Engine.Models.Actions;

namespace GloryToRome.Engine.Models.BuildingPowers;

public class SchoolPower : IBuildingPower
{
    public CardName Building => CardName.School;

    /// <inheritdoc />
    public bool GrantsThinkerCompletionBonus => true;

    /// <inheritdoc />
    public void OnStructureCompleted(GameState game, PlayerState player, Structure structure)
    {
        if (structure.Name != Building)
            return;

        var bonusActions = player.Influence;
        for (int i = 0; i < bonusActions; i++)
        {
            // Stops early when the game ends or the queue runs dry.
            if (game.IsGameOver)
                break;
            if (!game.CompletionBonusContexts.TryDequeue(out var contextFactory))
                break;

            var completionContext = contextFactory();
            // A context without a Thinker option still uses up a bonus. The Thinker is wrapped in
            // the usual before and after hooks, so Thinker-hook powers react to it too.
            if (completionContext.ThinkerBonusOption.HasValue)
            {
                game.Powers.OnThinkerAction(game, player);
                ThinkerAction.Execute(game, player, completionContext.ThinkerBonusOption.Value);
                game.Powers.OnAfterThinkerAction(game, player);
                // Signal the controlling agent that the bonus thinker is done, so next
                // queued Architect bonus can start its LayFoundation prompt.
                completionContext.OnBonusThinkerResolved?.Invoke();
            }
        }
    }
}
