/*
 * Resolves a Legionary demand. Each revealed hand card names a material. The player takes one card
 * of that material from the pool, and targeted opponents must surrender matching cards from hand
 * and, with the right power, from stockpile. Targets are the neighbors or, with a power, all
 * opponents; protected targets are skipped and reported with the building that protects them.
 * Surrender lists come from the caller, keyed by player index, and are checked against the demand
 * before any card moves. The outcome is stored in game.LastLegionaryResolution.
 */
namespace GloryToRome.Engine.Models.Actions;

public static class LegionaryResolver
{
    /// <summary>
    /// Returns Skipped only for an empty demand. Any failed check throws before the pool or any
    /// player changes.
    /// </summary>
    public static ActionResult Resolve(
        GameState game,
        PlayerState player,
        List<Card> demandCards,
        Dictionary<int, List<Card>> neighborSurrenders,
        Dictionary<int, List<Card>> stockpileSurrenders)
    {
        if (demandCards.Count == 0)
            return ActionResult.Skipped;

        foreach (var card in demandCards)
        {
            if (card.IsJack)
                throw new InvalidOperationException("Cannot use a Jack as a Legionary demand card.");
            if (!player.Hand.Contains(card))
                throw new InvalidOperationException("Demand card is not in the player's hand.");
        }

        // One entry per demand card, so two cards of the same material demand that material twice.
        var demandedMaterials = demandCards.Select(c => c.Name!.Value.GetMaterial()).ToList();
        var targets = GetTargets(game, player);
        // Without this power the stockpile is not demandable, so every stockpile surrender list
        // must be empty or validation throws.
        var legionaryToStockpile = game.Powers.CanDemandFromStockpile(player);

        // Every target's surrenders are validated before any card moves, so one bad list leaves
        // the pool and every target untouched. Both zones are checked, hand first.
        foreach (var t in targets.Where(t => !IsProtectedFromDemand(game, t, player)))
        {
            ValidateZoneSurrenders(t, neighborSurrenders.GetValueOrDefault(t.PlayerIndex, []), t.Hand, demandedMaterials, demandable: true, "hand");
            ValidateZoneSurrenders(t, stockpileSurrenders.GetValueOrDefault(t.PlayerIndex, []), t.Stockpile, demandedMaterials, demandable: legionaryToStockpile, "stockpile");
        }

        var poolResults = new List<PoolLegionaryResult>();
        foreach (var card in demandCards)
        {
            var mat = card.Name!.Value.GetMaterial();
            // Takes one matching non-Jack pool card per demand card. A miss is recorded in the
            // results and is not an error.
            var drew = TryTakeFromPool(game, player, mat);
            poolResults.Add(new PoolLegionaryResult(mat, drew));
        }

        // This flag is only recorded in the result; the targets were already chosen by GetTargets.
        var targetAllOpponents = game.Powers.CanDemandAllOpponents(player);
        var neighborResults = new List<NeighborLegionaryResult>();
        foreach (var t in targets)
        {
            // Protected targets give up nothing, even if surrender lists were supplied for them.
            // Those lists were never validated.
            if (IsProtectedFromDemand(game, t, player))
            {
                neighborResults.Add(new NeighborLegionaryResult(t.PlayerIndex, t.Name, true, GetProtectionSource(t), Array.Empty<Material>(), Array.Empty<Material>()));
                continue;
            }

            var neighborSurrender = neighborSurrenders.GetValueOrDefault(t.PlayerIndex, []);
            var stockSurrender = stockpileSurrenders.GetValueOrDefault(t.PlayerIndex, []);

            // Hand surrenders move before stockpile ones, and both land in the demanding player's
            // stockpile.
            ApplyZoneSurrenders(player, t.Hand, neighborSurrender);
            ApplyZoneSurrenders(player, t.Stockpile, stockSurrender);

            var fromHand = neighborSurrender.Select(c => c.Name!.Value.GetMaterial()).ToList();
            var fromStock = stockSurrender.Select(c => c.Name!.Value.GetMaterial()).ToList();
            neighborResults.Add(new NeighborLegionaryResult(
                t.PlayerIndex, t.Name, Protected: false, ProtectedBy: null,
                fromHand, fromStock));
        }

        game.LastLegionaryResolution = new LegionaryResolution(
            demandedMaterials,
            targetAllOpponents,
            poolResults,
            neighborResults);
        return ActionResult.Performed;
    }

    /// <summary>
    /// Neighbors wrap around the seating order. With four players, index 0 has left neighbor
    /// (0-1+4)%4 = 3 and right neighbor 1.
    /// </summary>
    internal static List<PlayerState> GetNeighbors(GameState game, PlayerState player)
    {
        var count = game.Players.Count;
        var playerIndex = player.PlayerIndex;
        var leftNeighbor = game.Players[(playerIndex - 1 + count) % count];
        var rightNeighbor = game.Players[(playerIndex + 1) % count];
        List<PlayerState> neighbors = [leftNeighbor];
        // With two players both neighbors are the same player, who is listed once. With one
        // player, the list holds that player itself.
        if (rightNeighbor != leftNeighbor)
            neighbors.Add(rightNeighbor);
        return neighbors;
    }

    /// <summary>
    /// With the all-opponents power, every other player is a target in seating order; otherwise
    /// only the neighbors are.
    /// </summary>
    internal static List<PlayerState> GetTargets(GameState game, PlayerState player)
    {
        if (game.Powers.CanDemandAllOpponents(player))
            return game.Players.Where(p => p != player).ToList();
        return GetNeighbors(game, player);
    }

    private static bool IsProtectedFromDemand(GameState game, PlayerState target, PlayerState attacker)
        => game.Powers.CanDefendLegionary(target, attacker);

    /// <summary>
    /// Wall is reported ahead of Palisade when both are complete. Returns null when neither is
    /// complete.
    /// </summary>
    private static string? GetProtectionSource(PlayerState target)
    {
        if (target.Structures.Any(s => s.IsComplete && s.Name == CardName.Wall))
            return "Wall";
        if (target.Structures.Any(s => s.IsComplete && s.Name == CardName.Palisade))
            return "Palisade";
        return null;
    }

    private static bool TryTakeFromPool(GameState game, PlayerState player, Material material)
    {
        // Takes the first matching card in pool order.
        var card = game.Pool.FirstOrDefault(c => !c.IsJack && c.Name!.Value.GetMaterial() == material);
        if (card is null) return false;
        game.Pool.Remove(card);
        player.Stockpile.Add(card);
        return true;
    }

    /// <summary>
    /// Throws on the first broken rule. It only reads the zones and never moves a card.
    /// </summary>
    private static void ValidateZoneSurrenders(
        PlayerState victim,
        List<Card> surrenders,
        List<Card> victimZone,
        List<Material> demandedMaterials,
        bool demandable,
        string zoneName)
    {
        // Compute max allowed per material = min(demand count, victim's count in zone).
        var demandCounts = demandedMaterials
            .GroupBy(m => m)
            .ToDictionary(g => g.Key, g => g.Count());
        var maxPerMaterial = new Dictionary<Material, int>();
        // A zone that is not demandable gets no allowances, so any card surrendered from it fails
        // the exact-count check below.
        if (demandable)
        {
            foreach (var (material, demandCount) in demandCounts)
            {
                var inZone = victimZone.Count(c => !c.IsJack && c.Name!.Value.GetMaterial() == material);
                var max = Math.Min(demandCount, inZone);
                // Example: Wood is demanded twice and the victim holds one Wood card in this zone,
                // so exactly one Wood must be surrendered. Holding none leaves no entry, and zero
                // are then required.
                if (max > 0) maxPerMaterial[material] = max;
            }
        }

        // Every surrendered card must come from a demanded material AND be present in the victim's zone.
        foreach (var card in surrenders)
        {
            if (card.IsJack)
                throw new InvalidOperationException("Cannot surrender a Jack.");
            var mat = card.Name!.Value.GetMaterial();
            if (!demandCounts.ContainsKey(mat))
                throw new InvalidOperationException($"Surrendered card material {mat} was not demanded.");
            if (!victimZone.Contains(card))
                throw new InvalidOperationException($"Surrendered card is not in {victim.Name}'s {zoneName}.");
        }

        // Surrenders must match the maximum per material exactly.
        var surrenderCounts = surrenders
            .GroupBy(c => c.Name!.Value.GetMaterial())
            .ToDictionary(g => g.Key, g => g.Count());
        // The union catches both cases: too few cards of a material that is owed, and cards of a
        // material that has no allowance.
        foreach (var mat in maxPerMaterial.Keys.Union(surrenderCounts.Keys))
        {
            var max = maxPerMaterial.GetValueOrDefault(mat, 0);
            var got = surrenderCounts.GetValueOrDefault(mat, 0);
            if (got != max)
                throw new InvalidOperationException($"{victim.Name} must surrender exactly {max} {mat} card(s) from {zoneName} but {got} were offered.");
        }
    }

    /// <summary>
    /// Each card here was already confirmed in the zone during validation, before this runs.
    /// </summary>
    private static void ApplyZoneSurrenders(PlayerState player, List<Card> victimZone, List<Card> surrenders)
    {
        foreach (var card in surrenders)
        {
            victimZone.Remove(card);
            player.Stockpile.Add(card);
        }
    }
}
