/*
 * Result of a rejoin attempt by token, including unknown tokens and closed rooms.
 */
namespace GloryToRome.Engine.Protocol;

public enum RejoinOutcome
{
    Rejoined,
    UnknownToken,
    RoomClosed,
    VersionMismatch,
}
