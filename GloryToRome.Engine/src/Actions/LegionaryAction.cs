/*
 * Carries out the Legionary role. It records the demanded materials, lets LegionaryResolver do the
 * work, and marks the player as resolved. It then runs the Forum win check and the legionary power
 * hook, in that order.
 */
namespace GloryToRome.Engine.Models.Actions;

public class LegionaryAction : IRoleActionHandler
{
    public Role Role => Role.Legionary;

    public ActionResult Execute(GameState game, PlayerState player, ActionContext context)
    {
        var demandedMaterials = context.DemandCards
            .Where(c => !c.IsJack)
            .Select(c => c.Name!.Value.GetMaterial())
            .ToList();
        // Jacks are dropped here because they carry no material; the resolver itself rejects them.
        game.LastLegionaryDemands = demandedMaterials;
        var result = LegionaryResolver.Resolve(game, player, context.DemandCards, context.NeighborSurrenders, context.StockpileSurrenders);
        game.LegionaryResolvedPlayerIndices.Add(player.PlayerIndex);
        ForumWinChecker.Check(game, player);
        game.Powers.OnLegionaryAction(game, player);
        return result;
    }
}
