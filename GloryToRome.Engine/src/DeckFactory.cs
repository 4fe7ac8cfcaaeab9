
namespace GloryToRome.Engine.Models;

/// <summary>
/// Creates shuffled Order decks and Jack decks for a game version.
/// </summary>
public static class DeckFactory
{
    private const int JackCount = 6;
    /// <summary>
    /// Only the initial capacity; the real size comes from the catalogue counts.
    /// </summary>
    private const int OrderDeckSize = 144;

    /// <summary>
    /// Creates an unshuffled Order deck for the given game version.
    /// Cards come from <see cref="CardCatalogue.GetCardsForVersion"/>, copy counts from <see cref="CardCatalogue.GetDeckCount"/>.
    /// </summary>
    public static List<Card> CreateOrderDeck(GameVersion version)
    {
        var deck = new List<Card>(OrderDeckSize);
        // Ids rise from 1 across all copies, so each copy of the same card name gets its own id.
        var nextId = 1;

        foreach (var cardData in CardCatalogue.GetCardsForVersion(version))
        {
            var count = CardCatalogue.GetDeckCount(cardData.Name);
            for (var copyIndex = 0; copyIndex < count; copyIndex++)
            {
                deck.Add(Card.CreateOrderCard(nextId++, cardData.Name));
            }
        }

        return deck;
    }

    /// <summary>
    /// Creates the six-card Jack deck.
    /// </summary>
    public static List<Card> CreateJackDeck(int startingId = 1000)
    {
        var deck = new List<Card>(JackCount);
        for (var index = 0; index < JackCount; index++)
        {
            deck.Add(Card.CreateJack(startingId + index));
        }

        return deck;
    }

    /// <summary>
    /// Shuffles the given deck in place using Fisher-Yates with the provided random source.
    /// </summary>
    public static void Shuffle(List<Card> deck, Random? random = null)
    {
        // Pass a seeded Random to get a repeatable order.
        random ??= Random.Shared;

        for (var index = deck.Count - 1; index > 0; index--)
        {
            // Next(index + 1) picks from 0 to index inclusive, so a card can stay put; this keeps
            // every order equally likely. Lists of 0 or 1 cards are left untouched.
            var swapIndex = random.Next(index + 1);
            (deck[index], deck[swapIndex]) = (deck[swapIndex], deck[index]);
        }
    }

    /// <summary>
    /// Creates a shuffled Order deck for the given game version.
    /// </summary>
    public static List<Card> CreateShuffledOrderDeck(GameVersion version, Random? random = null)
    {
        var deck = CreateOrderDeck(version);
        Shuffle(deck, random);
        return deck;
    }
}
