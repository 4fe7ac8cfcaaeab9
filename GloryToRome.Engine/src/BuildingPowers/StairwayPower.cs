namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Stairway: after an Architect action, the player may add a material card from
/// their stockpile to a completed structure of any player, their own or an
/// opponent's. The material must match the structure's site or building material,
/// and the structure becomes public.
/// </summary>
public class StairwayPower : IBuildingPower
{
    /// <summary>
    /// Runs after every Architect action, including one skipped with no choice.
    /// </summary>
    public CardName Building => CardName.Stairway;

    /// <inheritdoc />
    public void OnArchitectAction(GameState game, PlayerState player)
    {
        if (game.IsGameOver)
            return;
        if (!game.StairwayContexts.TryDequeue(out var contextFactory))
            return;

        // The factory runs only after the game-over check, so no decision is asked for once the
        // game has ended.
        var context = contextFactory();
        // A null card means the player declined, and the context is still consumed.
        if (context.ChosenCard == null)
            return;

        if (context.TargetPlayerIndex == null)
            throw new InvalidOperationException("Stairway context missing TargetPlayerIndex.");
        if (context.TargetStructure == null)
            throw new InvalidOperationException("Stairway context missing TargetStructure.");

        var target = game.Players[context.TargetPlayerIndex.Value];
        var targetStructure = context.TargetStructure;

        // Only completed structures of the named player are valid targets; the target may be the
        // player's own.
        if (!target.Structures.Contains(targetStructure) || !targetStructure.IsComplete)
            throw new InvalidOperationException(
                "Stairway target is not a completed structure of the target player.");

        var cardMaterial = context.ChosenCard.Name!.Value.GetMaterial();
        var buildingMaterial = targetStructure.Name.GetMaterial();

        // Either the site material or the building's own material is accepted.
        if (cardMaterial != targetStructure.SiteMaterial && cardMaterial != buildingMaterial)
            throw new InvalidOperationException(
                $"Stairway material {cardMaterial} does not match structure's material " +
                $"(site {targetStructure.SiteMaterial}, building {buildingMaterial}).");

        // Stockpile removal comes after all checks, so a rejected request leaves the stockpile
        // unchanged.
        if (!player.Stockpile.Remove(context.ChosenCard))
            throw new InvalidOperationException(
                "Stairway chosen card is not in the player's stockpile.");

        targetStructure.Materials.Add(context.ChosenCard);

        // Added once only, so repeated Stairway use keeps the public list free of duplicates.
        if (!game.PublicStructures.Contains(targetStructure))
            game.PublicStructures.Add(targetStructure);

        // All players are checked because the target may be an opponent whose structure now counts
        // for them.
        ForumWinChecker.CheckAll(game);
    }
}
