using System;

namespace GloryToRome.Engine.Models;

// Ends the game immediately by surrender, naming the given player as the winner.
public static class SurrenderHandler
{
    public static void Execute(GameState game, int winnerIndex)
    {
        // Only the winner index is checked; the game is ended even if it was already over.
        if (winnerIndex < 0 || winnerIndex >= game.Players.Count)
        {
            throw new ArgumentOutOfRangeException(
                nameof(winnerIndex),
                $"Winner index {winnerIndex} is out of range for a {game.Players.Count}-player game.");
        }

        game.IsGameOver = true;
        // Setting InstantWinnerIndex makes ScoreCalculator return this player without scoring.
        game.EndReason = GameEndReason.Surrender;
        game.InstantWinnerIndex = winnerIndex;
    }
}
