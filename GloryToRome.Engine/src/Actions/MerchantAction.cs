
/*
 * Carries out the Merchant role. It vaults a chosen stockpile card and, where powers allow, the
 * top deck card and a card from hand, each with its own log event. The three sources run in that
 * order. Vault capacity is checked against GetMaxVault just before each one, so the count includes
 * cards vaulted moments earlier in the same action. The merchant power hook runs at the end.
 */
namespace GloryToRome.Engine.Models.Actions;

public class MerchantAction : IRoleActionHandler
{
    public Role Role => Role.Merchant;

    public ActionResult Execute(GameState game, PlayerState player, ActionContext context)
    {
        bool hasStockpileCard = context.ChosenCard is not null;
        // Deck and hand sources need both the request in the context and the matching power;
        // without the power the request is ignored.
        bool hasDrawnCard = context.DrawMerchantCardFromDeck
            && game.Powers.CanDrawMerchantFromDeck(player);
        bool hasBasilicaCard = context.BasilicaHandCard is not null
            && game.Powers.CanVaultFromHand(player);

        if (!hasStockpileCard && !hasDrawnCard && !hasBasilicaCard) return ActionResult.Skipped;
        // A Jack has no material, so it is refused before any card moves.
        if (hasBasilicaCard && context.BasilicaHandCard!.IsJack)
            throw new InvalidOperationException("Cannot vault a Jack.");

        if (hasStockpileCard)
        {
            // Example: with a limit of 3 and 3 cards already vaulted, this throws before the card
            // leaves the stockpile.
            if (player.Vault.Count >= game.Powers.GetMaxVault(player))
                throw new InvalidOperationException("Cannot vault a card - vault is full.");
            if (!player.Stockpile.Remove(context.ChosenCard!))
                throw new InvalidOperationException("Chosen card is not in the player's stockpile.");
            player.AddToVault(context.ChosenCard!);

            var material = context.ChosenCard!.Name!.Value.GetMaterial();
            game.ActionLog.Add(game.TurnNumber, new MaterialSoldEvent(player.PlayerIndex, player.Name, material));
        }

        if (hasDrawnCard)
        {
            if (player.Vault.Count >= game.Powers.GetMaxVault(player))
                throw new InvalidOperationException("Cannot vault a card - vault is full.");
            // The event for this source records no material, only that a deck card was vaulted.
            var card = DeckDraw.Take(game);
            player.AddToVault(card);

            game.ActionLog.Add(game.TurnNumber, new VaultedFromDeckEvent(player.PlayerIndex, player.Name));
        }

        if (hasBasilicaCard)
        {
            if (player.Vault.Count >= game.Powers.GetMaxVault(player))
                throw new InvalidOperationException("Cannot vault a card - vault is full.");
            // A card missing from hand throws after the capacity check, before anything is added
            // to the vault.
            if (!player.Hand.Remove(context.BasilicaHandCard!))
                throw new InvalidOperationException("Basilica hand card is not in hand.");
            player.AddToVault(context.BasilicaHandCard!);

            var vaultedMaterial = context.BasilicaHandCard!.Name!.Value.GetMaterial();
            game.ActionLog.Add(game.TurnNumber, new VaultedFromHandEvent(player.PlayerIndex, player.Name, vaultedMaterial));
        }

        game.Powers.OnMerchantAction(game, player);
        return ActionResult.Performed;
    }
}
