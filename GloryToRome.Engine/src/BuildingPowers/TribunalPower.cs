namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Tribunal: after each Thinker action, the player may draw the top card
/// of the JackPile into their hand.
/// </summary>
public class TribunalPower : IBuildingPower
{
    public CardName Building => CardName.Tribunal;

    /// <inheritdoc />
    public bool GrantsTribunalDraw => true;

    /// <inheritdoc />
    public void OnAfterThinkerAction(GameState game, PlayerState player)
    {
        // A queued "false" declines the draw; no queued decision means the draw happens.
        if (game.TribunalDrawDecisions.TryDequeue(out var shouldDraw) && !shouldDraw)
            return;
        // An empty Jack pile means no draw, with no error.
        if (game.JackPile.Count == 0)
            return;

        // The top card is the last element of the list.
        var top = game.JackPile[^1];
        game.JackPile.RemoveAt(game.JackPile.Count - 1);
        player.Hand.Add(top);
    }
}
