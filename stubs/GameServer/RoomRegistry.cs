// Part of the stand-in game server (see Program.cs).
using System.Text.Json;
using GloryToRome.Engine.Models;
using GloryToRome.Engine.Protocol;
using Microsoft.AspNetCore.SignalR;

namespace GloryToRome.GameServer;

/// <summary>One seat of a room, held by a connection that may change on rejoin.</summary>
public sealed class Seat(int seatIndex, string name, string connectionId, bool isCreator)
{
    public int SeatIndex { get; } = seatIndex;
    public string Name { get; } = name;
    public bool IsCreator { get; } = isCreator;
    public string RejoinToken { get; } = Guid.NewGuid().ToString("N");
    public string ConnectionId { get; set; } = connectionId;
    public bool IsConnected { get; set; } = true;
}

public sealed class Room(string code, CreateRoomRequest request)
{
    public const int MaxSeats = 5;
    public string Code { get; } = code;
    public CreateRoomRequest Settings { get; } = request;
    public List<Seat> Seats { get; } = [];
    public RoomPhase Phase { get; set; } = RoomPhase.Lobby;

    public LobbyView View() => new(Code, Settings.GameVersion, Settings.BuildingPowersEnabled, Settings.IncludeExpansion,
        MaxSeats, Seats.Select(s => new SeatView(s.SeatIndex, s.Name, s.IsConnected, s.IsCreator)).ToList(), Phase);
}

/// <summary>
/// All rooms, in memory, behind one lock. Lobby syncs go out after the lock is released.
/// </summary>
public sealed class RoomRegistry(IHubContext<GameHub> hub)
{
    private const string CodeAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private readonly object _lock = new();
    private readonly Dictionary<string, Room> _rooms = [];

    public CreateRoomResult Create(string connectionId, CreateRoomRequest request)
    {
        if (request.ProtocolVersion != ProtocolInfo.Version)
            return new(CreateRoomOutcome.VersionMismatch, null, null, null, null);
        lock (_lock)
        {
            string code;
            do code = new string(Enumerable.Range(0, 8).Select(_ => CodeAlphabet[Random.Shared.Next(CodeAlphabet.Length)]).ToArray());
            while (_rooms.ContainsKey(code));
            var room = _rooms[code] = new Room(code, request);
            var seat = new Seat(0, request.DisplayName, connectionId, isCreator: true);
            room.Seats.Add(seat);
            return new(CreateRoomOutcome.Created, code, seat.SeatIndex, seat.RejoinToken, room.View());
        }
    }

    public JoinRoomResult Join(string connectionId, JoinRoomRequest request)
    {
        if (request.ProtocolVersion != ProtocolInfo.Version)
            return new(JoinRoomOutcome.VersionMismatch, null, null, null);
        Room? room;
        Seat seat;
        lock (_lock)
        {
            if (!_rooms.TryGetValue(request.JoinCode, out room))
                return new(JoinRoomOutcome.UnknownCode, null, null, null);
            if (room.Phase != RoomPhase.Lobby)
                return new(JoinRoomOutcome.GameInProgress, null, null, null);
            if (room.Seats.Count >= Room.MaxSeats)
                return new(JoinRoomOutcome.RoomFull, null, null, null);
            // A new seat takes the lowest free index, so the seats of those still here keep theirs.
            var index = Enumerable.Range(0, Room.MaxSeats).First(i => room.Seats.All(s => s.SeatIndex != i));
            seat = new Seat(index, request.DisplayName, connectionId, isCreator: false);
            room.Seats.Add(seat);
            room.Seats.Sort((a, b) => a.SeatIndex.CompareTo(b.SeatIndex));
        }
        SendLobby(room, except: connectionId);
        return new(JoinRoomOutcome.Joined, seat.SeatIndex, seat.RejoinToken, room.View());
    }

    public StartGameResult Start(string connectionId)
    {
        lock (_lock)
        {
            var (room, seat) = Find(connectionId);
            if (room is null || !seat!.IsCreator)
                return new(StartGameOutcome.NotCreator);
            if (room.Phase != RoomPhase.Lobby)
                return new(StartGameOutcome.AlreadyStarted);
            if (room.Seats.Count < 2)
                return new(StartGameOutcome.NotEnoughPlayers);
            room.Phase = RoomPhase.InGame;
            Task.Run(new RemoteGame(room, this).Play);
            return new(StartGameOutcome.Started);
        }
    }

    /// <summary>
    /// Leaving frees the seat. When the creator leaves a lobby, the room closes for the others.
    /// </summary>
    public void Leave(string connectionId)
    {
        Room? room;
        bool closed;
        lock (_lock)
        {
            (room, var seat) = Find(connectionId);
            if (room is null) return;
            room.Seats.Remove(seat!);
            closed = room.Seats.Count == 0 || seat!.IsCreator;
            if (closed)
                _rooms.Remove(room.Code);
        }
        if (closed)
            foreach (var other in room.Seats)
                Send(other, new RoomClosedMessage(RoomCloseReason.Aborted));
        else
            SendLobby(room);
    }

    public RejoinResult Rejoin(string connectionId, RejoinRequest request)
    {
        if (request.ProtocolVersion != ProtocolInfo.Version)
            return new(RejoinOutcome.VersionMismatch, null, null);
        Room? room;
        Seat? seat;
        lock (_lock)
        {
            room = _rooms.Values.FirstOrDefault(r => r.Seats.Any(s => s.RejoinToken == request.RejoinToken));
            seat = room?.Seats.First(s => s.RejoinToken == request.RejoinToken);
            if (room is null) return new(RejoinOutcome.UnknownToken, null, null);
            seat!.ConnectionId = connectionId;
            seat.IsConnected = true;
        }
        SendLobby(room, except: connectionId);
        return new(RejoinOutcome.Rejoined, seat.SeatIndex, room.View());
    }

    public void Disconnected(string connectionId)
    {
        Room? room;
        lock (_lock)
        {
            (room, var seat) = Find(connectionId);
            if (room is null) return;
            seat!.IsConnected = false;
        }
        SendLobby(room);
    }

    private (Room?, Seat?) Find(string connectionId)
    {
        foreach (var room in _rooms.Values)
            foreach (var seat in room.Seats)
                if (seat.ConnectionId == connectionId)
                    return (room, seat);
        return (null, null);
    }

    private void SendLobby(Room room, string? except = null)
    {
        if (room.Phase != RoomPhase.Lobby) return;
        var message = new LobbySyncMessage(room.View());
        foreach (var seat in room.Seats.Where(s => s.IsConnected && s.ConnectionId != except))
            Send(seat, message);
    }

    /// <summary>
    /// Serialised here as the base type, so the JSON carries the kind tag the client reads.
    /// </summary>
    public void Send(Seat seat, ServerMessage message) =>
        hub.Clients.Client(seat.ConnectionId)
            .SendAsync("Server", JsonSerializer.SerializeToElement(message, WireJson.Options))
            .GetAwaiter().GetResult();

    /// <summary>
    /// Asks the seat's current connection and waits for the answer; a seat that lost its
    /// connection is asked again once it rejoins.
    /// </summary>
    public PromptResponse Ask(Seat seat, GamePrompt prompt)
    {
        while (true)
        {
            var connectionId = seat.ConnectionId;
            try
            {
                return hub.Clients.Client(connectionId).InvokeAsync<PromptResponse>("Prompt", prompt, CancellationToken.None)
                    .GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                Thread.Sleep(1000);
                if (seat.IsConnected && seat.ConnectionId == connectionId) throw;
            }
        }
    }
}
