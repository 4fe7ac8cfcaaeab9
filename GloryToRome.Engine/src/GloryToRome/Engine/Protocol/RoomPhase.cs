/*
 * Lifecycle stage of a room: lobby, game in progress, or ended.
 */
namespace GloryToRome.Engine.Protocol;

public enum RoomPhase
{
    Lobby,
    InGame,
    Ended,
}
