/*
 * Why a game ended, such as exhausted deck or sites, or surrender.
 */
namespace GloryToRome.Engine.Models;

public enum GameEndReason
{
    DeckExhausted,
    SitesExhausted,
    Catacomb,
    ForumRomanum,
    Surrender,
}
