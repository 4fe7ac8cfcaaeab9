using Microsoft.AspNetCore.Builder;

namespace GloryToRome.Tests.Online;

/// <summary>The stand-in game server, started in the test on a free loopback port.</summary>
public sealed class StandInServer : IAsyncDisposable
{
    private readonly WebApplication _app = GameServer.Program.Create(["--urls", "http://127.0.0.1:0"]);

    public string Url => _app.Urls.First() + "/game";

    public static async Task<StandInServer> Start()
    {
        var server = new StandInServer();
        await server._app.StartAsync();
        return server;
    }

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}
