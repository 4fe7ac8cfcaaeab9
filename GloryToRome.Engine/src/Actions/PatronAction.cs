
/*
 * Carries out the Patron role: it hires a client from the pool and, where powers allow, from hand
 * and from the top of the deck. Each source checks clientele capacity against GetMaxClientele,
 * calls OnClientHired for the new client and logs an event. The action hook and the Forum win
 * check run once after all sources are done.
 */
namespace GloryToRome.Engine.Models.Actions;

public class PatronAction : IRoleActionHandler
{
    public Role Role => Role.Patron;

    public ActionResult Execute(GameState game, PlayerState player, ActionContext context)
    {
        bool hasPoolCard = context.ChosenCard is not null;
        // Hand and deck sources need both the request in the context and the matching power;
        // without the power the request is ignored.
        bool hasHandCard = context.HandClientCard is not null
            && game.Powers.CanHirePatronClientFromHand(player);
        bool hasDeckCard = context.DrawPatronCardFromDeck
            && game.Powers.CanDrawPatronFromDeck(player);

        if (!hasPoolCard && !hasHandCard && !hasDeckCard) return ActionResult.Skipped;

        if (hasPoolCard)
        {
            // Capacity is counted again for each source, so a pool hire can fill the last slot
            // before the hand source is checked.
            if (player.Clientele.Count >= game.Powers.GetMaxClientele(player))
                throw new InvalidOperationException("Cannot hire a client - clientele is full.");
            if (!game.Pool.Remove(context.ChosenCard!))
                throw new InvalidOperationException("Chosen card is not in the pool.");
            player.Clientele.Add(context.ChosenCard!);
            // Fires for each client right after it joins the clientele, before the next source is
            // handled.
            game.Powers.OnClientHired(game, player, context.ChosenCard!);

            var hiredRole = context.ChosenCard!.Name!.Value.GetRole();
            game.ActionLog.Add(game.TurnNumber, new ClientHiredEvent(player.PlayerIndex, player.Name, hiredRole, context.ChosenCard!.Name!.Value));
        }

        if (hasHandCard)
        {
            if (player.Clientele.Count >= game.Powers.GetMaxClientele(player))
                throw new InvalidOperationException("Cannot hire a client - clientele is full.");
            if (!player.Hand.Remove(context.HandClientCard!))
                throw new InvalidOperationException("Chosen hand client card is not in hand.");
            player.Clientele.Add(context.HandClientCard!);
            game.Powers.OnClientHired(game, player, context.HandClientCard!);

            var role = context.HandClientCard!.Name!.Value.GetRole();
            game.ActionLog.Add(game.TurnNumber, new ClientHiredFromHandEvent(player.PlayerIndex, player.Name, role, context.HandClientCard!.Name!.Value));
        }

        if (hasDeckCard)
        {
            // A full clientele does not throw for the deck source. The hire is given up and
            // logged, and the deck is not touched.
            if (player.Clientele.Count >= game.Powers.GetMaxClientele(player))
            {
                game.ActionLog.Add(game.TurnNumber, new BarHireForgoneEvent(player.PlayerIndex, player.Name));
            }
            else
            {
                var card = DeckDraw.Take(game);
                player.Clientele.Add(card);
                game.Powers.OnClientHired(game, player, card);

                game.ActionLog.Add(game.TurnNumber, new ClientHiredFromDeckEvent(player.PlayerIndex, player.Name));
            }
        }

        game.Powers.OnPatronAction(game, player);
        ForumWinChecker.Check(game, player);
        return ActionResult.Performed;
    }
}
