using GloryToRome.Engine.Models.Actions;

namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Power of a completed Domus Aurea, applied after a Legionary action: it tears down matching empty
/// foundations of undefended opponents and recycles them.
/// </summary>
public class DomusAureaPower : IBuildingPower
{
    public CardName Building => CardName.DomusAurea;

    public void OnLegionaryAction(GameState game, PlayerState player)
    {
        // With no demanded materials there is nothing a teardown could match, so the queued
        // context is left untouched.
        if (game.LastLegionaryDemands == null || game.LastLegionaryDemands.Count == 0)
            return;
        // One context is consumed per call; with none queued the attacker made no teardown
        // choices.
        if (!game.DomusAureaContexts.TryDequeue(out var context))
            return;

        var targets = LegionaryResolver.GetTargets(game, player);
        foreach (var victim in targets)
        {
            // Skip victims whose defenders (Palisade, Wall) stopped the tear-down.
            if (game.Powers.CanDefendLegionary(victim, player))
                continue;
            // A victim with no entry, or a null entry, keeps all their structures.
            if (!context.DomusAureaTeardowns.TryGetValue(victim.PlayerIndex, out var teardown)) continue;
            if (teardown == null) continue;

            // Validate the teardown target at execution time, not at intent-capture time,
            // so multiple Domus Aurea spenders in the same flush can't queue contradictory
            // teardowns (completed structures or non-empty foundations).
            if (teardown.IsComplete)
                throw new InvalidOperationException(
                    $"Cannot tear down a completed structure ({teardown.Name}).");
            if (teardown.Materials.Count != 0)
                throw new InvalidOperationException(
                    $"Structure {teardown.Name} has materials; Domus Aurea requires an empty foundation.");

            // Material residue (site value) must match a demanded material.
            var material = teardown.Name.GetMaterial();
            // Demands are known non-empty here, so the null-forgiving access holds.
            if (!game.LastLegionaryDemands!.Contains(material))
                throw new InvalidOperationException(
                    $"Structure material {material} does not match any demanded material.");

            // Removal happens before the site is moved, so a structure missing from the victim
            // throws with no state changed for this victim.
            if (!victim.Structures.Remove(teardown))
                throw new InvalidOperationException(
                    $"Structure {teardown.Name} is not in {victim.Name}'s structures.");

            // Recycle residue: move site to attacker's influence, give the structure's
            // nominal foundation card to the attacker's stockpile.
            // Reattach the site to the attacker's influence pile so it counts toward
            // the Forum win condition. Null the structure's reference to avoid a
            // double-count (the structure contributes 0 without a site).
            var site = teardown.Site!;
            player.AddInfluenceSite(site);
            teardown.Site = null;

            // The foundation card itself goes to the stockpile, not to the pool.
            player.Stockpile.Add(teardown.Foundation);
        }

        // Recycling sites may have completed the attacker's Forum.
        ForumWinChecker.Check(game, player);
    }
}
