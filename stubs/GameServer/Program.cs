// Stand-in for the game's server, which is not part of this project: one SignalR hub at /game
// that keeps rooms in memory and plays each room's game with the engine. No accounts,
// persistence or scaling.
using GloryToRome.Engine.Protocol;

namespace GloryToRome.GameServer;

public static class Program
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions = WireJson.Options);
        builder.Services.AddSingleton<RoomRegistry>();
        var app = builder.Build();
        app.MapHub<GameHub>("/game");
        return app;
    }
}
