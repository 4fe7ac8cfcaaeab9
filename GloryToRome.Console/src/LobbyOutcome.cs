using GloryToRome.Engine.Protocol;

namespace GloryToRome.Console;

/// <summary>Player chose Leave from the lobby screen.</summary>
public sealed record Left : LobbyOutcome;

/// <summary>The connection failed.</summary>
public sealed record ConnectionFailed : LobbyOutcome;

/// <summary>The server closed the room.</summary>
public sealed record RoomClosed(RoomCloseReason Reason) : LobbyOutcome;
