/*
 * Carries out the building half of an Architect turn: laying a foundation on an in-town or
 * out-of-town site, adding a material card to an unfinished structure, or finishing one outright
 * with a Marble card. ArchitectAction reads the player's choices from the ActionContext, asks
 * game.Powers which powers apply, picks the card source and site material, and hands off to
 * BuildingActionHelper. The helper methods check preconditions before moving cards, take sites
 * from game.Sites and log each step. On completion they move the site into the player's influence,
 * fire completion powers and test the end conditions.
 */
using System;
using System.Collections.Generic;

namespace GloryToRome.Engine.Models.Actions;

/// <summary>
/// Stateless utilities for building actions (Architect option B and Scriptorium option E).
/// </summary>
public static class BuildingActionHelper
{
    /// <summary>
    /// The site material comes from the card unless an override is given. A duplicate building or a
    /// missing in-town site throws before any card or site moves.
    /// </summary>
    public static ActionResult LayInTownFoundation(GameState game, PlayerState player,
        Card foundationCard, List<Card> source, Material? overrideSiteMaterial = null)
    {
        var foundationName = foundationCard.Name!.Value;
        var neededMaterial = overrideSiteMaterial ?? foundationName.GetMaterial();

        if (player.HasFoundationOrStructure(foundationName))
            throw new InvalidOperationException($"Player already has a foundation or structure named {foundationName}.");
        if (!game.Sites.IsInTownAvailable(neededMaterial))
            throw new InvalidOperationException($"No in-town {neededMaterial} site is available.");

        // The card is removed before the site is taken, so a missing card leaves the supply whole.
        if (!source.Remove(foundationCard))
            throw new InvalidOperationException("Foundation card is not in the source collection.");
        var site = game.Sites.TakeInTownSite(neededMaterial);

        player.Structures.Add(new Structure(foundationCard, site));
        game.ActionLog.Add(game.TurnNumber, new FoundationLaidEvent(
            player.PlayerIndex, player.Name, foundationCard.Name!.Value, neededMaterial));

        // Taking the last in-town site ends the game at once; the new foundation is already placed
        // and logged by then.
        if (game.Sites.AreAllInTownSitesExhausted())
        {
            game.IsGameOver = true;
            game.EndReason = GameEndReason.SitesExhausted;
        }
        return ActionResult.Performed;
    }

    /// <summary>
    /// Works like LayInTownFoundation but uses out-of-town sites. singleAction only feeds the
    /// logged event, and laying here never ends the game.
    /// </summary>
    public static ActionResult LayOutOfTownFoundation(GameState game, PlayerState player,
        Card foundationCard, List<Card> source, bool singleAction = false, Material? overrideSiteMaterial = null)
    {
        var foundationName = foundationCard.Name!.Value;
        var neededMaterial = overrideSiteMaterial ?? foundationName.GetMaterial();

        if (player.HasFoundationOrStructure(foundationName))
            throw new InvalidOperationException($"Player already has a foundation or structure named {foundationName}.");
        if (!game.Sites.IsOutOfTownAvailable(neededMaterial))
            throw new InvalidOperationException($"No out-of-town {neededMaterial} site is available.");

        // As in town, the card is removed before the site is taken.
        if (!source.Remove(foundationCard))
            throw new InvalidOperationException("Foundation card is not in the source collection.");

        var site = game.Sites.TakeOutOfTownSite(neededMaterial);
        player.Structures.Add(new Structure(foundationCard, site));

        // No "all out-of-town exhausted" rule in the 2013 base rules.
        game.ActionLog.Add(game.TurnNumber, new OutOfTownFoundationLaidEvent(
            player.PlayerIndex, player.Name, foundationCard.Name!.Value, singleAction));
        return ActionResult.Performed;
    }

    /// <summary>
    /// Only the card's material is checked, not the site material or the materials already on
    /// target. HandleCompletion then runs unconditionally, whereas AddMaterial first checks
    /// IsComplete.
    /// </summary>
    public static ActionResult ScriptoriumComplete(GameState game, PlayerState player, Card marbleCard,
        Structure target, List<Card> source)
    {
        if (target.IsComplete)
            throw new InvalidOperationException("Structure is already complete.");
        if (marbleCard.Name!.Value.GetMaterial() != Material.Marble)
            throw new InvalidOperationException("Scriptorium completion requires a Marble material card.");
        if (!source.Remove(marbleCard))
            throw new InvalidOperationException("Marble card is not in the source collection.");

        target.Materials.Add(marbleCard);
        target.ForceCompleted = true;
        // The final true marks this as a Scriptorium completion; AddMaterial logs false.
        game.ActionLog.Add(game.TurnNumber, new MaterialAddedEvent(
            player.PlayerIndex, player.Name, Material.Marble, marbleCard.Name!.Value, target.Name, true));
        HandleCompletion(target, player, game);
        return ActionResult.Performed;
    }

    /// <summary>
    /// forceComplete only sets ForceCompleted after the card is placed. Ownership is checked before
    /// the card leaves source.
    /// </summary>
    public static ActionResult AddMaterial(GameState game, PlayerState player, Card materialCard, Structure target,
        List<Card> source, bool forceComplete = false)
    {
        if (target.IsComplete)
            throw new InvalidOperationException("Structure is already complete.");
        if (!player.Structures.Contains(target))
            throw new InvalidOperationException("Structure does not belong to the acting player.");

        if (!source.Remove(materialCard))
            throw new InvalidOperationException("Material card is not in the source collection.");

        var cardMaterial = materialCard.Name!.Value.GetMaterial();
        bool normalMatch = cardMaterial == target.SiteMaterial;
        // Powers are asked only on a plain mismatch: a Rubble card on a Stone site consults
        // game.Powers, but a Stone card on a Stone site does not.
        bool powerMatch = !normalMatch && game.Powers.CanUseMaterial(player, materialCard, target);

        if (!normalMatch && !powerMatch)
        {
            // The card was already removed, so it is appended back before throwing and ends up at
            // the end of source.
            source.Add(materialCard);
            throw new InvalidOperationException(
                $"Material {cardMaterial} does not match the structure's required material {target.SiteMaterial}.");
        }

        target.Materials.Add(materialCard);
        if (forceComplete)
            target.ForceCompleted = true;

        game.ActionLog.Add(game.TurnNumber, new MaterialAddedEvent(
            player.PlayerIndex, player.Name, cardMaterial, materialCard.Name!.Value, target.Name, false));

        // Testing after logging keeps the material event ahead of the completion event in the log.
        if (target.IsComplete)
            HandleCompletion(target, player, game);

        return ActionResult.Performed;
    }

    /// <summary>
    /// Shared by both completion paths. The site joins the player's influence and the event is
    /// built while the structure still holds its site; then powers react, then the end checks run.
    /// </summary>
    private static void HandleCompletion(Structure structure, PlayerState player, GameState game)
    {
        player.AddInfluenceSite(structure.Site!);
        game.ActionLog.Add(game.TurnNumber, new StructureCompletedEvent(
            player.PlayerIndex, player.Name, structure.Name, structure.SiteValue));
        structure.Site = null; // detach; the site now counts in the player's influence

        // Completion powers run before the end checks and may change the state, even ending the
        // game, before Catacomb and Forum are tested.
        game.Powers.OnStructureCompleted(game, player, structure);

        // Catacomb: any player completes one → game over immediately.
        if (structure.Name == CardName.Catacomb)
        {
            game.IsGameOver = true;
            game.EndReason = GameEndReason.Catacomb;
            // Returning here skips the Forum check, so EndReason stays Catacomb.
            return;
        }

        ForumWinChecker.Check(game, player);
    }
}

/// <summary>
/// Architect action: laying foundations or adding materials to structures.
/// </summary>
public class ArchitectAction : IRoleActionHandler
{
    public Role Role => Role.Architect;

    /// <summary>
    /// The first matching arm wins, so a flag whose power is absent falls through. For example,
    /// UseScriptoriumCompletion without the power becomes an ordinary AddMaterial. Foundations
    /// always come from the hand.
    /// </summary>
    public ActionResult Execute(GameState game, PlayerState player, ActionContext context)
    {
        // With neither a card nor a mode the player passes, but after-Architect powers still run
        // and the result is Skipped.
        if (context.ChosenCard == null && context.BuildMode == null)
        {
            game.Powers.OnArchitectAction(game, player);
            return ActionResult.Skipped;
        }

        // Pool sourcing applies only to materials, and this request is rejected before any state
        // changes.
        if (context.UsePoolForArchitectMaterial && context.BuildMode == BuildMode.LayFoundation)
            throw new InvalidOperationException("Archway only allows Pool as material source, not for laying foundations.");
        // If the pool was requested but no power allows it, the stockpile is used. This value
        // feeds only the Scriptorium arm.
        var source = context.UsePoolForArchitectMaterial && game.Powers.CanUsePoolForArchitectMaterial(player)
            ? game.Pool
            : player.Stockpile;
        // Forced completion applies only to ordinary material placement on a given target, and
        // only when a power demands it for that structure.
        bool forceComplete = context.BuildMode == BuildMode.AddMaterial
            && !context.UseScriptoriumCompletion
            && context.TargetStructure is { } ts
            && game.Powers.ForcesCompletionOnArchitectMaterial(player, ts);

        // An override material is passed only if a power allows any site material for this card
        // name; otherwise null lets the card decide. A null BuildMode with a chosen card reaches
        // the default arm and throws.
        var result = context.BuildMode switch
        {
            BuildMode.LayFoundation when context.IsOutOfTownSite && context.UseOutOfTownSingleAction
                && game.Powers.AllowSingleActionOutOfTown(player)
                => BuildingActionHelper.LayOutOfTownFoundation(game, player, context.ChosenCard!, player.Hand, true,
                    context.OverrideSiteMaterial != null && game.Powers.AllowAnySiteMaterial(player, context.ChosenCard!.Name!.Value) ? context.OverrideSiteMaterial : null),
            BuildMode.LayFoundation when context.IsOutOfTownSite
                => BuildingActionHelper.LayOutOfTownFoundation(game, player, context.ChosenCard!, player.Hand, false,
                    context.OverrideSiteMaterial != null && game.Powers.AllowAnySiteMaterial(player, context.ChosenCard!.Name!.Value) ? context.OverrideSiteMaterial : null),
            BuildMode.LayFoundation
                => BuildingActionHelper.LayInTownFoundation(game, player, context.ChosenCard!, player.Hand,
                    context.OverrideSiteMaterial != null && game.Powers.AllowAnySiteMaterial(player, context.ChosenCard!.Name!.Value) ? context.OverrideSiteMaterial : null),
            BuildMode.AddMaterial when context.UseScriptoriumCompletion
                && game.Powers.AllowScriptoriumCompletion(player)
                => BuildingActionHelper.ScriptoriumComplete(game, player, context.ChosenCard!, context.TargetStructure!, source),
            BuildMode.AddMaterial when context.UsePoolForArchitectMaterial
                && game.Powers.CanUsePoolForArchitectMaterial(player)
                => BuildingActionHelper.AddMaterial(game, player, context.ChosenCard!, context.TargetStructure!, game.Pool, forceComplete),
            BuildMode.AddMaterial
                => BuildingActionHelper.AddMaterial(game, player, context.ChosenCard!, context.TargetStructure!, player.Stockpile, forceComplete),
            _ => throw new ArgumentException("Invalid build mode.", nameof(context))
        };

        // Reached only when the action did not throw, so a failed action skips these hooks.
        game.Powers.OnArchitectAction(game, player);
        return result;
    }
}
