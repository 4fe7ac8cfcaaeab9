using GloryToRome.Engine.Models;

namespace GloryToRome.Engine.Protocol;

/// <summary>
/// One row in <see cref="LobbyView.Seats"/>. Indexed from 0 in the room's seat order, not the
/// engine's turn order. <c>IsCreator</c> lets the client show the host marker without having
/// to track the creator's seat index separately.
/// </summary>
public sealed record SeatView(
    int SeatIndex,
    string DisplayName,
    bool IsConnected,
    bool IsCreator);

/// <summary>
/// Snapshot of a room's lobby state, suitable for any client in the room.
/// </summary>
public sealed record LobbyView(
    string JoinCode,
    GameVersion GameVersion,
    bool BuildingPowersEnabled,
    bool IncludeExpansion,
    int MaxSeats,
    IReadOnlyList<SeatView> Seats,
    RoomPhase Phase);

/// <summary>
/// Client → server request to create a new room.
/// </summary>
public sealed record CreateRoomRequest(
    int ProtocolVersion,
    string DisplayName,
    GameVersion GameVersion,
    bool BuildingPowersEnabled,
    bool IncludeExpansion);

/// <summary>
/// Result of a <c>create_room</c> call. <c>Outcome.Ok</c> implies <c>JoinCode</c>,
/// <c>SeatIndex</c>, <c>RejoinToken</c>, and <c>Lobby</c> are all non-null. Other outcomes leave
/// those fields null.
/// </summary>
public sealed record CreateRoomResult(
    CreateRoomOutcome Outcome,
    string? JoinCode,
    int? SeatIndex,
    string? RejoinToken,
    LobbyView? Lobby);

/// <summary>
/// Client → server request to join an existing room by its join code.
/// </summary>
public sealed record JoinRoomRequest(
    int ProtocolVersion,
    string JoinCode,
    string DisplayName);

/// <summary>
/// Result of a <c>join_room</c> call. Same nullability shape as <see cref="CreateRoomResult"/>.
/// </summary>
public sealed record JoinRoomResult(
    JoinRoomOutcome Outcome,
    int? SeatIndex,
    string? RejoinToken,
    LobbyView? Lobby);
