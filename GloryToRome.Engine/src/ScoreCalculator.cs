/*
 * Turns a finished GameState into a GameResult. An unfinished game is refused, and an instant win
 * returns the winner with no per-player scores. Otherwise BuildPlayerScores scores every vault
 * first, because merchant bonuses are allocated across all players' vault scores together, then
 * adds influence and building VP for each player. DetermineWinner narrows the field by total VP,
 * then by hand size, then by seat order from the leader. HighestScoringAmong reuses both steps on
 * a subset of players and always scores as a non-training game.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GloryToRome.Engine.Models;

// Computes the final game result from a completed GameState.
//
// The total VP rules are: influence + vault + merchant + building.
// Tie-break by cards in hand, then seat order starting from the leader. If the game ended with an instant winner, that player is the winner.
public static class ScoreCalculator
{
    public static GameResult Calculate(GameState game, bool isTrainingGame)
    {
        if (!game.IsGameOver)
        {
            throw new InvalidOperationException("Cannot calculate score - the game has not ended.");
        }

        // On this path PlayerScores is empty, so consumers cannot read a score breakdown after an
        // instant win.
        if (game.InstantWinnerIndex is not null)
        {
            return new GameResult
            {
                PlayerScores = Array.Empty<PlayerScore>(),
                WinnerIndex = game.InstantWinnerIndex.Value,
                IsTiebreak = false,
                EndReason = game.EndReason!.Value
            };
        }

        var playerScores = BuildPlayerScores(game, isTrainingGame);
        var (winnerIndex, isTiebreak) = DetermineWinner(playerScores, game);

        return new GameResult
        {
            PlayerScores = playerScores,
            WinnerIndex = winnerIndex,
            IsTiebreak = isTiebreak,
            EndReason = game.EndReason!.Value
        };
    }

    // Returns the index of the highest-scoring player among the given candidates, using the usual tie-breaks.
    public static int HighestScoringAmong(GameState game, IEnumerable<int> candidateIndices)
    {
        // A set removes duplicate candidates and makes the Contains check below cheap.
        var candidates = candidateIndices.ToHashSet();
        // Every player is scored before filtering, because merchant bonuses depend on all vaults;
        // an empty candidate set leaves nothing for Max in DetermineWinner, which then throws.
        var scores = BuildPlayerScores(game, isTrainingGame: false)
            .Where(s => candidates.Contains(s.PlayerIndex))
            .ToList();
        return DetermineWinner(scores, game).WinnerIndex;
    }

    private static List<PlayerScore> BuildPlayerScores(GameState game, bool isTrainingGame)
    {
        // Keyed by PlayerIndex; duplicate indices would make ToDictionary throw.
        var vaultScores = game.Players.ToDictionary(
            p => p.PlayerIndex,
            p => VaultScorer.Calculate(p.Vault));

        var merchantBonuses = MerchantBonusAllocator.Allocate(vaultScores);

        return game.Players.Select(player =>
        {
            var influenceVp = player.Influence;
            var vaultVp = vaultScores[player.PlayerIndex].TotalValue;
            // merchantBonuses maps each bonus to the index of the player who holds it, so holding
            // two bonuses yields 2 × MerchantBonus.Value.
            var merchantBonusVp = merchantBonuses.Count(kvp => kvp.Value == player.PlayerIndex) * MerchantBonus.Value;
            var buildingBonusVp = BuildingVpScorer.Calculate(player, game, isTrainingGame);

            return new PlayerScore
            {
                PlayerIndex = player.PlayerIndex,
                PlayerName = player.Name,
                InfluenceVp = influenceVp,
                VaultVp = vaultVp,
                MerchantBonusVp = merchantBonusVp,
                BuildingBonusVp = buildingBonusVp,
                TotalVp = influenceVp + vaultVp + merchantBonusVp + buildingBonusVp
            };
        }).ToList();
    }

    private static (int WinnerIndex, bool IsTiebreak) DetermineWinner(
        IReadOnlyList<PlayerScore> playerScores,
        GameState game)
    {
        var maxVp = playerScores.Max(s => s.TotalVp);
        var tiedForHighest = playerScores.Where(s => s.TotalVp == maxVp).ToList();

        if (tiedForHighest.Count == 1)
        {
            return (tiedForHighest[0].PlayerIndex, false);
        }

        // This indexes Players by PlayerIndex, so it relies on each player's index matching its
        // position in the list.
        var maxHand = tiedForHighest.Max(s => game.Players[s.PlayerIndex].CardsInHand);
        var tiedForHand = tiedForHighest
            .Where(s => game.Players[s.PlayerIndex].CardsInHand == maxHand)
            .ToList();

        if (tiedForHand.Count == 1)
        {
            return (tiedForHand[0].PlayerIndex, true);
        }

        var playerCount = game.Players.Count;
        for (var i = 0; i < playerCount; i++)
        {
            // Walks the seats starting at the leader, so with 4 players, leader 2 and a tie
            // between seats 0 and 3, the order is 2, 3, 0, 1 and seat 3 wins.
            var idx = (game.LeaderIndex + i) % playerCount;
            if (tiedForHand.Any(s => s.PlayerIndex == idx))
            {
                return (idx, true);
            }
        }

        // Reached only when no tied index falls in the range 0 to playerCount − 1.
        return (tiedForHand[0].PlayerIndex, true);
    }
}
