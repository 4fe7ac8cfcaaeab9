namespace GloryToRome.Console;

/// <summary>
/// Client settings: the game server's hub URL.
/// </summary>
public sealed record ClientConfig(string ServerUrl);
