
/*
 * Carries out the Craftsman role for one player. The player lays a foundation or adds a material
 * to a structure, or, when a power allows, plays the top deck card. The handler first works out
 * whether the card comes from the deck or from the hand, and checks the deck case. It then hands
 * the building work to a BuildingActionHelper method chosen by build mode and power checks.
 * OnCraftsmanAction runs after every action that is performed.
 */
namespace GloryToRome.Engine.Models.Actions;

public class CraftsmanAction : IRoleActionHandler
{
    public Role Role => Role.Craftsman;

    public ActionResult Execute(GameState game, PlayerState player, ActionContext context)
    {
        // A deck play needs both the request in the context and the player's power. A request
        // without the power falls back to the hand and is not refused.
        var isFountainPlay = context.DrawCraftsmanCardFromDeck
            && game.Powers.CanDrawCraftsmanFromDeck(player);

        List<Card> cardSource = isFountainPlay ? game.Deck : player.Hand;

        if (context.ChosenCard is null && context.BuildMode is null && !isFountainPlay)
            return ActionResult.Skipped;

        if (isFountainPlay)
        {
            // The chosen card must be the very object at the end of the deck list, which is the
            // top card. An empty deck, or a null chosen card, throws here.
            if (game.Deck.Count == 0 || context.ChosenCard != game.Deck[^1])
                throw new InvalidOperationException("Fountain drawn card must be the top of the deck.");
        }

        // With no build mode, a deck play just draws the top card into the hand and ends the
        // action without any building.
        if (isFountainPlay && context.BuildMode is null)
        {
            player.Hand.Add(DeckDraw.Take(game));
            game.Powers.OnCraftsmanAction(game, player);
            return ActionResult.Performed;
        }

        // Arms are tried in order, so the out-of-town single-action case wins over the plain
        // out-of-town and in-town cases. An override site material is passed only when the power
        // allows any site for the chosen card. A hand card with a null build mode reaches the
        // default arm and throws.
        var result = context.BuildMode switch
        {
            BuildMode.LayFoundation when context.IsOutOfTownSite && context.UseOutOfTownSingleAction && game.Powers.AllowSingleActionOutOfTown(player)
                => BuildingActionHelper.LayOutOfTownFoundation(game, player, context.ChosenCard!, cardSource, singleAction: true, overrideSiteMaterial: context.OverrideSiteMaterial is not null && game.Powers.AllowAnySiteMaterial(player, context.ChosenCard!.Name!.Value) ? context.OverrideSiteMaterial : null),
            BuildMode.LayFoundation when context.IsOutOfTownSite
                => BuildingActionHelper.LayOutOfTownFoundation(game, player, context.ChosenCard!, cardSource, singleAction: false, overrideSiteMaterial: context.OverrideSiteMaterial is not null && game.Powers.AllowAnySiteMaterial(player, context.ChosenCard!.Name!.Value) ? context.OverrideSiteMaterial : null),
            BuildMode.LayFoundation
                => BuildingActionHelper.LayInTownFoundation(game, player, context.ChosenCard!, cardSource, overrideSiteMaterial: context.OverrideSiteMaterial is not null && game.Powers.AllowAnySiteMaterial(player, context.ChosenCard!.Name!.Value) ? context.OverrideSiteMaterial : null),
            BuildMode.AddMaterial when context.UseScriptoriumCompletion && game.Powers.AllowScriptoriumCompletion(player)
                => BuildingActionHelper.ScriptoriumComplete(game, player, context.ChosenCard!, context.TargetStructure!, cardSource),
            BuildMode.AddMaterial
                => BuildingActionHelper.AddMaterial(game, player, context.ChosenCard!, context.TargetStructure!, cardSource, false),
            _ => throw new ArgumentException("Invalid build mode.", nameof(context)),
        };

        // After a deck play the deck may now be empty, so its exhausted state is updated before
        // the power hook runs.
        if (isFountainPlay) DeckDraw.MarkExhaustedIfEmpty(game);
        game.Powers.OnCraftsmanAction(game, player);
        return result;
    }
}
