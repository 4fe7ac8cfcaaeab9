/*
 * Writes the end-of-game summary to a TextWriter, from either a local GameState or, in a networked
 * game, the start info and the client's last view. Both Render overloads print the same header
 * block and end with a separator. An empty PlayerScores list takes a short path that prints only
 * the winner line. Otherwise the score table and winner line come first. Hand counts are supplied
 * through a delegate, so the tiebreak logic can read them from either the local players or the
 * network view. Vault and merchant sections need every player's vault, so only the local overload
 * prints them.
 */
using GloryToRome.Engine.Models;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Console;

public static class GameResultRenderer
{
    /// <summary>
    /// Expression-bodied, so the 48-character line is rebuilt on every access.
    /// </summary>
    private static string Separator => ConsoleColour.Repeat(ConsoleColour.BoxH, 48);

    /// <summary>
    /// Renders the game result to the output. Separated from the end-game loop
    /// for testability.
    /// </summary>
    public static void Render(GameResult result, GameState game, TextWriter output)
    {
        RenderHeaderBlock(result, output);

        // Names are listed in Players order, and WinnerIndex is used as a position in this list.
        var names = game.Players.Select(p => p.Name).ToList();

        // With no scores the game is reported as won outright by WinnerIndex, and the table, vault
        // and merchant sections are skipped.
        if (result.PlayerScores.Count == 0)
        {
            RenderInstantWin(result, names, output);
        }
        else
        {
            RenderScoreTable(result, output);
            output.WriteLine();
            RenderWinnerAnnouncement(result, names,
                i => game.Players[i].CardsInHand, output);
            output.WriteLine();
            RenderVaultBreakdown(result, game, output);
            output.WriteLine();
            RenderMerchantBonuses(game, output);
            output.WriteLine();
        }

        output.WriteLine(Separator);
    }

    /// <summary>
    /// Renders the result for a networked game, using only data the local
    /// client has. The client has never seen other players' vaults, so no
    /// vault breakdown or merchant bonuses are rendered.
    /// </summary>
    public static void Render(GameResult result, GameStartInfo start,
        PlayerViewData lastView, TextWriter output)
    {
        RenderHeaderBlock(result, output);

        if (result.PlayerScores.Count == 0)
        {
            RenderInstantWin(result, start.PlayerNames, output);
        }
        else
        {
            RenderScoreTable(result, output);
            output.WriteLine();
            RenderWinnerAnnouncement(result, start.PlayerNames,
                i => lastView.Players[i].HandCount, output);
            output.WriteLine();
        }

        output.WriteLine(Separator);
    }

    private static void RenderHeaderBlock(GameResult result, TextWriter output)
    {
        output.WriteLine(Separator);
        output.WriteLine(ConsoleColour.Bold($"GAME OVER - {EndReasonLabel(result.EndReason)}"));
        output.WriteLine(Separator);
        output.WriteLine();
    }

    private static void RenderInstantWin(GameResult result,
        IReadOnlyList<string> playerNames, TextWriter output)
    {
        output.WriteLine(
            $"{playerNames[result.WinnerIndex]} wins by {EndReasonLabel(result.EndReason)}!");
        output.WriteLine();
    }

    private static void RenderScoreTable(GameResult result, TextWriter output)
    {
        // The column is at least as wide as the "Player" heading and widens for the longest label,
        // including the winner's asterisk; for example, labels "Ann*" and "Bob" give width 6,
        // while "Cornelia*" gives 9.
        var nameWidth = Math.Max("Player".Length,
            result.PlayerScores.Max(s => PlayerLabel(s, result.WinnerIndex).Length));

        // Each numeric width matches its heading's length, so values right-align under their
        // headings.
        output.WriteLine(
            $"{"Player".PadRight(nameWidth)} {"Influence",9} {"Vault",5} {"Bonus",5} {"Buildings",9} {"TOTAL",5}");

        foreach (var score in result.PlayerScores)
        {
            var label = PlayerLabel(score, result.WinnerIndex);
            output.WriteLine(
                $"{label.PadRight(nameWidth)} {score.InfluenceVp,9} {score.VaultVp,5} {score.MerchantBonusVp,5} {score.BuildingBonusVp,9} {score.TotalVp,5}");
        }
    }

    private static void RenderWinnerAnnouncement(GameResult result,
        IReadOnlyList<string> playerNames, Func<int, int> cardsInHand,
        TextWriter output)
    {
        var winnerName = playerNames[result.WinnerIndex];

        // Without a tiebreak no hand counts are consulted.
        if (!result.IsTiebreak)
        {
            output.WriteLine(ConsoleColour.Bold($"{winnerName} wins!"));
            return;
        }

        // The tied set is every other player whose total equals the winner's.
        var winnerScore = result.PlayerScores.First(s => s.PlayerIndex == result.WinnerIndex);
        var tied = result.PlayerScores
            .Where(s => s.TotalVp == winnerScore.TotalVp && s.PlayerIndex != result.WinnerIndex)
            .ToList();

        var winnerCards = cardsInHand(result.WinnerIndex);
        // The winner is compared with the largest hand among the tied players; for example, a
        // winner with 4 cards against tied hands of 2 and 3 prints "4 cards in hand vs 3".
        var runnerUpMax = tied.Max(s => cardsInHand(s.PlayerIndex));

        // Only a strictly larger hand is credited as the reason; any other outcome is reported as
        // a win on position.
        if (winnerCards > runnerUpMax)
            output.WriteLine($"{winnerName} wins! (tiebreak - {winnerCards} cards in hand vs {runnerUpMax})");
        else
            output.WriteLine(
                $"{winnerName} wins! (tiebreak - position, tied on {winnerCards} cards in hand)");
    }

    private static void RenderVaultBreakdown(GameResult result, GameState game, TextWriter output)
    {
        output.WriteLine("Vault Breakdown:");

        // The width is the longest raw name; the extra 1 added below leaves room for the colon, so
        // "Ann" beside "Claudia" becomes "Ann:" padded to 8.
        var nameColWidth = result.PlayerScores.Max(s => game.Players[s.PlayerIndex].Name.Length);

        foreach (var score in result.PlayerScores)
        {
            var player = game.Players[score.PlayerIndex];
            var vaultScore = VaultScorer.Calculate(player.Vault);

            // Materials run from highest GetValue to lowest, with ties broken by enum number so
            // the order is stable; an empty count map prints "(empty)".
            var materialList = vaultScore.MaterialCounts.Count == 0
                ? "(empty)"
                : string.Join(", ", vaultScore.MaterialCounts
                    .OrderByDescending(kvp => kvp.Key.GetValue())
                    .ThenBy(kvp => (int)kvp.Key)
                    .Select(kvp => $"{ConsoleColour.ForMaterial(kvp.Key, kvp.Key.ToString())}x{kvp.Value}"));

            var name = (player.Name + ":").PadRight(nameColWidth + 1);
            output.WriteLine($" {name} {materialList}");
        }
    }

    private static void RenderMerchantBonuses(GameState game, TextWriter output)
    {
        // Vault scores are recomputed for every player, keyed by PlayerIndex, and the allocator
        // maps each material to a holder index or null.
        var vaults = game.Players.ToDictionary(
            p => p.PlayerIndex,
            p => VaultScorer.Calculate(p.Vault));
        var bonuses = MerchantBonusAllocator.Allocate(vaults);

        output.WriteLine("Merchant Bonuses:");

        // Materials are sorted ascending by value, then by enum number, and printed two per row;
        // with an odd count the last row has an empty right cell.
        var materials = Enum.GetValues<Material>()
            .OrderBy(m => m.GetValue())
            .ThenBy(m => (int)m)
            .ToList();

        for (int i = 0; i < materials.Count; i += 2)
        {
            var left = BonusEntry(materials[i], bonuses, game);
            var right = i + 1 < materials.Count
                ? BonusEntry(materials[i + 1], bonuses, game)
                : "";
            // The left cell is padded to 24 visible characters; colour escape codes don't count.
            var padding = new string(' ', Math.Max(0, 24 - ConsoleColour.VisibleLength(left)));
            output.WriteLine($" {left}{padding}{right}");
        }
    }

    private static string BonusEntry(Material material, Dictionary<Material, int?> bonuses, GameState game)
    {
        // A null holder means nobody received that material's bonus; otherwise the index is used
        // as a position in game.Players.
        var holder = bonuses[material].HasValue
            ? game.Players[bonuses[material]!.Value].Name
            : "no award";
        return $"{ConsoleColour.ForMaterial(material, material.ToString())}: {holder}";
    }

    /// <summary>
    /// The asterisk marks the winner and counts toward the table's name width.
    /// </summary>
    private static string PlayerLabel(PlayerScore score, int winnerIndex)
        => score.PlayerIndex == winnerIndex ? $"{score.PlayerName}*" : score.PlayerName;

    /// <summary>
    /// Any value not listed falls back to the enum member's name.
    /// </summary>
    private static string EndReasonLabel(GameEndReason reason) => reason switch
    {
        GameEndReason.DeckExhausted => "Deck Exhausted",
        GameEndReason.SitesExhausted => "Sites Exhausted",
        GameEndReason.Catacomb => "Catacomb",
        GameEndReason.ForumRomanum => "Forum Romanum",
        GameEndReason.Surrender => "Surrender",
        _ => reason.ToString(),
    };
}
