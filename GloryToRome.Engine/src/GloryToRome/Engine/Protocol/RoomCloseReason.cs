/*
 * Why a room was closed: expiry, abort, or server shutdown.
 */
namespace GloryToRome.Engine.Protocol;

public enum RoomCloseReason
{
    Expired,
    Aborted,
    ServerShutdown,
}
