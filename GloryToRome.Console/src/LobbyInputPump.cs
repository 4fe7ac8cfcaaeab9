namespace GloryToRome.Console;

/// <summary>
/// Reads single keypresses while in the pre-game lobby and turns them into
/// <see cref="LobbyCommand"/>s posted to a <see cref="LobbyController"/>.
/// A background task polls <see cref="System.Console.KeyAvailable"/> so the main
/// loop stays responsive to server messages.
/// </summary>
public sealed class LobbyInputPump
{
    private readonly LobbyController _controller;

    public LobbyInputPump(LobbyController controller)
    {
        _controller = controller;
    }

    public Task RunAsync(CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Polling KeyAvailable keeps ReadKey from blocking, so cancellation is checked at
                // least every 30 ms instead of waiting on a keypress.
                if (!System.Console.KeyAvailable) { Thread.Sleep(30); continue; }

                // Upper-casing the key lets both 's' and 'S' match. intercept: true stops the key
                // from being echoed onto the lobby screen.
                var key = char.ToUpperInvariant(System.Console.ReadKey(intercept: true).KeyChar);
                switch (key)
                {
                    case 'L':
                        // The pump only posts the command. The controller decides what Leave or
                        // Start does, so this runs the same for host and guest.
                        _controller.PostCommand(LobbyCommand.Leave);
                        break;
                    case 'S':
                        _controller.PostCommand(LobbyCommand.Start);
                        break;
                    // Any other key is ignored
                }
            }
        }, cancellationToken);
    }
}
