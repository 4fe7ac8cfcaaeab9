/*
 * What a thinking player takes: a Jack, or a draw from the deck.
 */
namespace GloryToRome.Engine.Models;

public enum ThinkerOption
{
    TakeJack,
    DrawFromDeck,
}
