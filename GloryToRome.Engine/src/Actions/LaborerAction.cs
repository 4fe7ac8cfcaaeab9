
/*
 * Carries out the Laborer role: it moves a chosen pool card into the player's stockpile and, when
 * a power permits, a card from hand as well. Each gathered material is logged. A card missing from
 * its source zone throws. After the moves, the laborer power hook runs, then the Forum win check.
 */
namespace GloryToRome.Engine.Models.Actions;

public class LaborerAction : IRoleActionHandler
{
    public Role Role => Role.Laborer;

    public ActionResult Execute(GameState game, PlayerState player, ActionContext context)
    {
        bool hasPoolCard = context.ChosenCard is not null;
        // A hand card counts only when the power allows stockpiling from hand. Without the power
        // it is ignored rather than refused.
        bool hasDockCard = context.DockHandCard is not null
            && game.Powers.CanStockpileFromHand(player);

        if (!hasPoolCard && !hasDockCard) return ActionResult.Skipped;
        // A Jack has no material, so it is refused before any card moves.
        if (hasDockCard && context.DockHandCard!.IsJack)
            throw new InvalidOperationException("Cannot stockpile a Jack.");

        // The pool card is handled before the hand card, and each is logged with its own event
        // type.
        if (hasPoolCard)
        {
            if (!game.Pool.Remove(context.ChosenCard!))
                throw new InvalidOperationException("Chosen card is not in the pool.");
            player.Stockpile.Add(context.ChosenCard!);

            var material = context.ChosenCard!.Name!.Value.GetMaterial();
            game.ActionLog.Add(game.TurnNumber, new MaterialGatheredEvent(player.PlayerIndex, player.Name, material, context.ChosenCard!.Name!.Value));
        }

        if (hasDockCard)
        {
            if (!player.Hand.Remove(context.DockHandCard!))
                throw new InvalidOperationException("Dock hand card is not in hand.");
            player.Stockpile.Add(context.DockHandCard!);

            var dockMat = context.DockHandCard!.Name!.Value.GetMaterial();
            game.ActionLog.Add(game.TurnNumber, new MaterialGatheredFromHandEvent(player.PlayerIndex, player.Name, dockMat, context.DockHandCard!.Name!.Value));
        }

        game.Powers.OnLaborerAction(game, player);
        // Runs last, after every card move and the power hook have finished.
        ForumWinChecker.Check(game, player);
        return ActionResult.Performed;
    }
}
