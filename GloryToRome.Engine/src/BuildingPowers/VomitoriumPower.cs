/*
 * Consumes one queued Thinker discard context. If it asks for a discard, the whole hand is
 * emptied: Jacks go to the Jack pile and all other cards to the pool.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class VomitoriumPower : IBuildingPower
{
    public CardName Building => CardName.Vomitorium;

    /// <inheritdoc />
    public bool AllowsVomitoriumPreDiscard => true;

    public void OnThinkerAction(GameState game, PlayerState player)
    {
        if (!game.ThinkerDiscardContexts.TryDequeue(out var context))
            return;
        if (!context.VomitoriumShouldDiscard)
            return;

        // Copied first so that clearing the hand does not disturb the loop.
        var cardsToDiscard = player.Hand.ToList();
        player.Hand.Clear();

        foreach (var card in cardsToDiscard)
        {
            if (card.IsJack)
            {
                game.JackPile.Add(card);
            }
            else
            {
                game.Pool.Add(card);
            }
        }
    }
}
