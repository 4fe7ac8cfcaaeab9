
namespace GloryToRome.Engine.Models;

/// <summary>
/// Manages drawing cards from the game deck.
/// Marks the game as exhausted when the deck runs out.
/// </summary>
public static class DeckDraw
{
    /// <summary>
    /// Removes and returns the top card from the deck.
    /// </summary>
    /// <param name="game">The game state whose deck to draw from.</param>
    /// <returns>The drawn card.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the deck is empty.</exception>
    public static Card Take(GameState game)
    {
        if (game.Deck.Count == 0)
        {
            throw new InvalidOperationException("Cannot draw from an empty deck.");
        }

        // The top of the deck is the end of the list, so removal is O(1) with no shifting.
        var card = game.Deck[^1];
        game.Deck.RemoveAt(game.Deck.Count - 1);
        // Drawing the last card ends the game at once, even though that card is still returned.
        MarkExhaustedIfEmpty(game);

        return card;
    }

    /// <summary>
    /// Ends the game with a deck-exhausted reason if the deck is empty and the game is not already over.
    /// </summary>
    public static void MarkExhaustedIfEmpty(GameState game)
    {
        // An earlier end reason is kept; only a game still running is ended here.
        if (game.Deck.Count == 0 && !game.IsGameOver)
        {
            game.IsGameOver = true;
            game.EndReason = GameEndReason.DeckExhausted;
        }
    }
}
