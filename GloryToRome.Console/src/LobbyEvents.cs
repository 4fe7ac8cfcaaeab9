/*
 * Events that report the connection's transport state to the lobby loop.
 */
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Console;

public sealed record LobbyReconnectingEvent : LobbyEvent;
public sealed record LobbyConnectionClosedEvent : LobbyEvent;
