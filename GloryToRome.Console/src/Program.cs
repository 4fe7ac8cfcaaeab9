namespace GloryToRome.Console;

public static class Program
{
    /// <summary>
    /// The first argument, if any, is the game server's hub URL.
    /// </summary>
    public static void Main(string[] args) =>
        new MainMenu(new ClientConfig(args.Length > 0 ? args[0] : "http://localhost:5000/game")).Run();
}
