/*
 * Record types wrap each input the lobby handles (server message, command, rejoin result) and the
 * game-start outcome carrying sync data.
 */
using System.Threading.Channels;

using GloryToRome.Engine.Protocol;

namespace GloryToRome.Console;

public abstract record LobbyEvent;
public sealed record ServerMessageEvent(ServerMessage Message) : LobbyEvent;
public sealed record CommandEvent(LobbyCommand Command) : LobbyEvent;
public sealed record LobbyRejoinedEvent(RejoinResult Result) : LobbyEvent;

/// <summary>
/// Records compare by their wrapped values, so two outcomes holding equal sync messages count as
/// equal.
/// </summary>
public abstract record LobbyOutcome;
public sealed record GameStarted(GameSyncMessage Sync) : LobbyOutcome;
