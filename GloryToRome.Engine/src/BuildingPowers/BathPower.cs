using System;

namespace GloryToRome.Engine.Models.BuildingPowers;

public class BathPower : GloryToRome.Engine.Models.IBuildingPower
{
    public CardName Building => CardName.Bath;

    /// <summary>
    /// Runs one action of the hired client's role. It does nothing if the game is over, the client
    /// has no name, or no context was queued. Each hire consumes one queued context factory.
    /// </summary>
    public void OnClientHired(GameState game, PlayerState player, Card client)
    {
        if (game.IsGameOver) return;
        
        if (client.Name == null) return;
        if (!game.BathActionContexts.TryDequeue(out var contextFactory)) return;

        var context = contextFactory(client);
        var role = client.Name.Value.GetRole();

        switch (role)
        {
            case Role.Patron:     new GloryToRome.Engine.Models.Actions.PatronAction().Execute(game, player, context); break;
            case Role.Laborer:    new GloryToRome.Engine.Models.Actions.LaborerAction().Execute(game, player, context); break;
            case Role.Craftsman:  new GloryToRome.Engine.Models.Actions.CraftsmanAction().Execute(game, player, context); break;
            case Role.Architect:  new GloryToRome.Engine.Models.Actions.ArchitectAction().Execute(game, player, context); break;
            case Role.Merchant:   new GloryToRome.Engine.Models.Actions.MerchantAction().Execute(game, player, context); break;
            case Role.Legionary:  new GloryToRome.Engine.Models.Actions.LegionaryAction().Execute(game, player, context); break;
            // A role outside the six handled ones throws rather than being silently ignored.
            default:              throw new ArgumentOutOfRangeException(nameof(client), role, "Unknown role.");
        }
    }
}
