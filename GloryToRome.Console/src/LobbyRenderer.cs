/*
 * Writes one lobby screen as plain lines to the given writer: a ruled header, the join code and
 * game mode, a numbered seat list with host, you and disconnected markers, then a prompt chosen by
 * whether the viewer created the room and how many seats are filled.
 */
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Console;

/// <summary>
/// Renders the pre-game lobby screen from a server-sent <see cref="LobbyView"/>.
/// Pure presentation: takes a <see cref="TextWriter"/> so it is unit-testable
/// without a terminal.
/// </summary>
public static class LobbyRenderer
{
    /// <summary>
    /// Number of repeated box-drawing characters in each rule line.
    /// </summary>
    private const int Width = 60;
    public const int MinPlayers = 2;

    public static void Render(TextWriter output, LobbyView lobby, int yourSeatIndex, bool youAreCreator)
    {
        var line = ConsoleColour.Repeat(ConsoleColour.BoxH, Width);
        output.WriteLine(line);
        output.WriteLine("    GLORY TO ROME - ONLINE LOBBY");
        output.WriteLine(line);
        output.WriteLine();
        output.WriteLine("    Join code:    " + ConsoleColour.Bold(JoinCodeText.ForDisplay(lobby.JoinCode)));
        output.WriteLine($"    Game:         {lobby.GameVersion} - {(lobby.BuildingPowersEnabled ? "full (building powers)" : "training")}");
        output.WriteLine();

        // Filled seats shown against capacity, e.g. three seats in a four-seat room prints
        // "Players (3/4):".
        output.WriteLine($"    Players ({lobby.Seats.Count}/{lobby.MaxSeats}):");
        foreach (var seat in lobby.Seats)
        {
            var host = seat.IsCreator ? "  [host]" : "";
            var you = seat.SeatIndex == yourSeatIndex ? "  (you)" : "";
            var offline = seat.IsConnected ? "" : "  (disconnected)";
            // SeatIndex is zero-based, so seat 0 is printed as "1.".
            output.WriteLine($"    {seat.SeatIndex + 1}. {seat.DisplayName}{host}{you}{offline}");
        }

        output.WriteLine();
        // Only the creator sees the start prompt, and only once Seats.Count reaches MinPlayers; a
        // creator alone in the room gets the waiting line instead, while other players never see
        // the seat count affect their prompt.
        if (youAreCreator)
            output.WriteLine(lobby.Seats.Count >= MinPlayers
                ? "  Press [S] to start the game, or [L] to leave."
                : $"  Waiting for players ({MinPlayers} needed to start). Press [L] to leave.");
        else
            output.WriteLine("    Waiting for the host to start the game... Press [L] to leave.");
        output.WriteLine(line);
    }
}
