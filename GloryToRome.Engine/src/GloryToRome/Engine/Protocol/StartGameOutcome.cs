/*
 * Result of a request to start a room's game, or why it was refused.
 */
namespace GloryToRome.Engine.Protocol;

public enum StartGameOutcome
{
    Started,
    NotCreator,
    NotEnoughPlayers,
    AlreadyStarted,
}
