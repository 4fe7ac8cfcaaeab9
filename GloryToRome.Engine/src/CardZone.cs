/*
 * Places a card can be, from deck and hand to structures and the Jack deck.
 */
namespace GloryToRome.Engine.Models;

public enum CardZone
{
    Deck,
    Hand,
    Pool,
    Clientele,
    Stockpile,
    Vault,
    Foundation,
    StructureMaterial,
    Influence,
    JackDeck,
}
