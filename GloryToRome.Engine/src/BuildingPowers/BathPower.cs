/*
 * Each time a client is hired while the game is still running, dequeues one context factory,
 * builds a context from that client and at once performs a single action of the role on the
 * client's card. No action runs if the card has no name or no context is queued.
 */
using System;
using GloryToRome.Engine.Models.Actions;

namespace GloryToRome.Engine.Models.BuildingPowers;

public class BathPower : IBuildingPower
{
    public CardName Building => CardName.Bath;

    public void OnClientHired(GameState game, PlayerState player, Card client)
    {
        if (game.IsGameOver) return;
        
        // A nameless card has no role to resolve, so it returns before a queued context is
        // consumed.
        if (client.Name == null) return;
        // With nothing queued, the hire gives no bonus action.
        if (!game.BathActionContexts.TryDequeue(out var contextFactory)) return;

        var context = contextFactory(client);
        var role = client.Name.Value.GetRole();

        switch (role)
        {
            case Role.Patron:     new PatronAction().Execute(game, player, context); break;
            case Role.Laborer:    new LaborerAction().Execute(game, player, context); break;
            case Role.Craftsman:  new CraftsmanAction().Execute(game, player, context); break;
            case Role.Architect:  new ArchitectAction().Execute(game, player, context); break;
            case Role.Merchant:   new MerchantAction().Execute(game, player, context); break;
            case Role.Legionary:  new LegionaryAction().Execute(game, player, context); break;
            // A role not listed above throws instead of being skipped silently.
            default:              throw new ArgumentOutOfRangeException(nameof(client), role, "Unknown role.");
        }
    }
}
