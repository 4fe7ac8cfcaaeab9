/*
 * Result of a request to create a room on the server.
 */
namespace GloryToRome.Engine.Protocol;

public enum CreateRoomOutcome
{
    Created,
    VersionMismatch,
    ServerFull,
}
