/*
 * Result of joining a room by code, or the reason it was refused.
 */
namespace GloryToRome.Engine.Protocol;

public enum JoinRoomOutcome
{
    Joined,
    UnknownCode,
    RoomFull,
    GameInProgress,
    VersionMismatch,
    RateLimited,
}
