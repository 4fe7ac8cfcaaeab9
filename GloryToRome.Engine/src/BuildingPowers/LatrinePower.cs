/*
 * Consumes one queued Thinker discard context and moves its named card from hand to pool. An empty
 * queue, no card, or a card not in hand does nothing.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class LatrinePower : IBuildingPower
{
    public CardName Building => CardName.Latrine;

    /// <inheritdoc />
    public bool AllowsLatrinePreDiscard => true;

    public void OnThinkerAction(GameState game, PlayerState player)
    {
        if (!game.ThinkerDiscardContexts.TryDequeue(out var context))
            return;

        var card = context.LatrineDiscardCard;
        if (card == null)
            return;

        if (!player.Hand.Remove(card))
            return;

        game.Pool.Add(card);
    }
}
