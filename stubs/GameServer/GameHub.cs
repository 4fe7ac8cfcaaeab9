// Part of the stand-in game server (see Program.cs).
using GloryToRome.Engine.Protocol;
using Microsoft.AspNetCore.SignalR;

namespace GloryToRome.GameServer;

/// <summary>The methods the client invokes; the rooms do the work.</summary>
public sealed class GameHub(RoomRegistry rooms) : Hub
{
    public CreateRoomResult CreateRoom(CreateRoomRequest request) => rooms.Create(Context.ConnectionId, request);

    public JoinRoomResult JoinRoom(JoinRoomRequest request) => rooms.Join(Context.ConnectionId, request);

    public StartGameResult StartGame() => rooms.Start(Context.ConnectionId);

    public void LeaveRoom() => rooms.Leave(Context.ConnectionId);

    public RejoinResult Rejoin(RejoinRequest request) => rooms.Rejoin(Context.ConnectionId, request);

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        rooms.Disconnected(Context.ConnectionId);
        return base.OnDisconnectedAsync(exception);
    }
}
