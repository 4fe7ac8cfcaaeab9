/*
 * Holds the protocol version constant; several outcome enums carry a VersionMismatch result.
 */
namespace GloryToRome.Engine.Protocol;

public static class ProtocolInfo
{
    public const int Version = 1;
}
