using System.Text.Json.Serialization;
using GloryToRome.Engine.Models;

namespace GloryToRome.Engine.Protocol;

/// <summary>
/// Server → client push. Clients read it as this base type, so every kind needs its own entry
/// here, and "$type" must come first in the JSON object.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(LobbySyncMessage), "lobbySync")]
[JsonDerivedType(typeof(RoomClosedMessage), "roomClosed")]
[JsonDerivedType(typeof(GameSyncMessage), "gameSync")]
public abstract record ServerMessage;

/// <summary>The room's lobby changed.</summary>
public sealed record LobbySyncMessage(LobbyView Lobby) : ServerMessage;

/// <summary>The room was closed.</summary>
public sealed record RoomClosedMessage(RoomCloseReason Reason) : ServerMessage;

/// <summary>
/// What one seat sees of a running game: the start info, that seat's view and the log; Result is
/// set once the game is over.
/// </summary>
public sealed record GameSyncMessage(
    GameStartInfo Start,
    PlayerViewData View,
    IReadOnlyList<LogEvent> Log,
    GameResult? Result) : ServerMessage;

/// <summary>The seats' names in the engine's player order.</summary>
public sealed record GameStartInfo(IReadOnlyList<string> PlayerNames);

/// <summary>
/// One question for one seat. Min and Max bound a MultiSelect, SkipLabel names an OptionalMenu's
/// option 0, and ZeroBased numbers a Menu from 0.
/// </summary>
public sealed record GamePrompt(
    PromptKind Kind,
    string Text,
    IReadOnlyList<string> Options,
    int Min = 1,
    int Max = 1,
    string? SkipLabel = null,
    bool ZeroBased = false);

/// <summary>
/// The answer to a GamePrompt: the zero-based indexes of the chosen options (none for a skipped
/// OptionalMenu), or Yes for a Confirm.
/// </summary>
public sealed record PromptResponse(IReadOnlyList<int> Choices, bool Yes = false);

/// <summary>Client → server request to take a seat back after a reconnect.</summary>
public sealed record RejoinRequest(int ProtocolVersion, string RejoinToken);

/// <summary>Result of a rejoin; SeatIndex and Lobby are set only when Outcome is Rejoined.</summary>
public sealed record RejoinResult(RejoinOutcome Outcome, int? SeatIndex, LobbyView? Lobby);

/// <summary>Result of a request to start the room's game.</summary>
public sealed record StartGameResult(StartGameOutcome Outcome);
