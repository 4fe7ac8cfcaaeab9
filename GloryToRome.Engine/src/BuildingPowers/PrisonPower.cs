using System;

namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Prison: when completed, the owner takes a completed structure from an
/// opponent. The structure moves to the owner's Structures. As compensation,
/// the owner's most recently gained influence site goes to that opponent.
/// </summary>
public class PrisonPower : IBuildingPower
{
    public CardName Building => CardName.Prison;

    /// <inheritdoc />
    public void OnStructureCompleted(GameState game, PlayerState player, Structure structure)
    {
        // Only the Prison's own completion triggers the steal.
        if (structure.Name != Building)
            return;
        if (game.IsGameOver)
            return;
        if (!game.PrisonCompletionContexts.TryDequeue(out var context))
            return;
        // A missing target player or structure means the owner declined, and the queued context is
        // still consumed.
        if (context.TargetPlayerIndex == null || context.TargetStructure == null)
            return;

        var target = game.Players[context.TargetPlayerIndex.Value];
        var steal = context.TargetStructure;

        if (!target.Structures.Contains(steal) || !steal.IsComplete)
            throw new InvalidOperationException(
                "Prison target is not a completed structure of the target player.");
        // Prevents the owner holding two structures of the same name after the move.
        if (player.HasFoundationOrStructure(steal.Name))
            throw new InvalidOperationException(
                $"Prison owner already has a foundation or structure named {steal.Name}.");

        // Compensation: the owner's most recently gained influence site goes to the target.
        var comp = player.InfluenceSites[^1];

        // The structure is moved before the site so both transfers use the checked values.
        target.Structures.Remove(steal);
        steal.AcquisitionNote = "stolen via Prison from " + target.Name;
        player.Structures.Add(steal);

        comp.AcquisitionNote = "Prison compensation from " + player.Name;
        player.RemoveInfluenceSite(comp);
        target.AddInfluenceSite(comp);

        // Any bonus-action passive on the stolen structure activates immediately.
        game.Powers.OnStructureCompleted(game, player, steal);
    }
}
