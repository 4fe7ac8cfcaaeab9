namespace GloryToRome.Engine.Models;

/// <summary>
/// Checks the central win conditions:
///   Imperium: the Forum with all client types in Camp.
///   Otherwise: the Forum Romanum with all client types AND all materials.
/// </summary>
public static class ForumWinChecker
{
    /// <summary>
    /// Built once from every declared Role, so adding a Role to the enum automatically tightens the
    /// client condition.
    /// </summary>
    private static readonly HashSet<Role> AllRoles = [.. Enum.GetValues<Role>()];
    private static readonly HashSet<Material> AllMaterials = [.. Enum.GetValues<Material>()];

    /// <summary>
    /// Returns true and ends the game if the given player meets the win conditions.
    /// Returns false if the game is already over or the conditions are not met.
    /// </summary>
    public static bool Check(GameState game, PlayerState player)
    {
        // A finished game never gets a second instant winner; this also keeps an earlier winner's
        // index from being overwritten.
        if (game.IsGameOver)
        {
            return false;
        }

        if (!MeetsWinCondition(game, player))
        {
            return false;
        }

        SetInstantWin(game, player);
        return true;
    }

    /// <summary>
    /// Simultaneous check for all players.
    /// Collects all players who meet win conditions:
    ///   - None → returns false
    ///   - One → sets that player as instant winner, returns true
    ///   - Multiple → tiebreaker: highest score wins, instant winner set
    /// </summary>
    public static bool CheckAll(GameState game)
    {
        if (game.IsGameOver)
        {
            return false;
        }

        // Every player is tested against the same state before anything is written, so whoever is
        // earlier in seat order gets no advantage.
        var winners = game.Players.Where(p => MeetsWinCondition(game, p)).ToList();

        if (winners.Count == 0)
        {
            return false;
        }

        PlayerState instantWinner;

        if (winners.Count == 1)
        {
            instantWinner = winners[0];
        }
        else
        {
            // Tiebreaker among the simultaneous winners
            var scores = winners.Select(w => w.PlayerIndex).ToList();
            // Only the tied winners' indices are passed in; the returned index is used to look up
            // Players, so it must be a seat index, not a position in the winners list.
            var highestIndex = ScoreCalculator.HighestScoringAmong(game, scores);
            instantWinner = game.Players[highestIndex];
        }

        SetInstantWin(game, instantWinner);
        return true;
    }

    // ─── Win condition logic ───────────────────────────────────────────────────

    private static bool MeetsWinCondition(GameState game, PlayerState player)
    {
        if (game.Version == GameVersion.Imperium)
        {
            // Imperium asks for no materials; only the Forum plus the client condition count.
            return HasForumAccess(game, player, CardName.Forum)
                && MeetsClientCondition(game, player);
        }

        return HasForumAccess(game, player, CardName.ForumRomanum)
            && MeetsClientCondition(game, player)
            && MeetsMaterialCondition(game, player);
    }

    /// <summary>
    /// A matching public structure gives every player access, so several players can qualify at
    /// once.
    /// </summary>
    private static bool HasForumAccess(GameState game, PlayerState player, CardName forum)
        => player.HasCompletedStructure(forum)
            || game.PublicStructures.Any(s => s.Name == forum);

    /// <summary>
    /// A building power can satisfy the condition on its own; the actual Camp contents are checked
    /// only when no power covers it.
    /// </summary>
    private static bool MeetsClientCondition(GameState game, PlayerState player)
        => game.Powers.HasForumClientConditionSatisfied(player)
            || HasAllClientTypes(player);

    private static bool MeetsMaterialCondition(GameState game, PlayerState player)
        => game.Powers.HasForumMaterialConditionSatisfied(player)
            || HasAllMaterialTypes(player);

    // ─── Condition checks (public for testing) ────────────────────────────────

    /// <summary>Returns true if the player has at least one client card of each Role in its Camp.</summary>
    public static bool HasAllClientTypes(PlayerState player)
    {
        // Cards with no Name are skipped, so they never count toward any Role.
        var rolesInCamp = player.Clientele
            .Where(c => c.Name.HasValue)
            .Select(c => c.Name!.Value.GetRole())
            .ToHashSet();

        // Duplicates of one Role count once; an empty Clientele fails whenever Role has any
        // values.
        return AllRoles.IsSubsetOf(rolesInCamp);
    }

    /// <summary>Returns true if the player has at least one stockpile card of each Material in its Camp.</summary>
    public static bool HasAllMaterialTypes(PlayerState player)
    {
        // Cards with no Name are skipped here as well, so they supply no Material.
        var materialsInCamp = player.Stockpile
            .Where(c => c.Name.HasValue)
            .Select(c => c.Name!.Value.GetMaterial())
            .ToHashSet();

        return AllMaterials.IsSubsetOf(materialsInCamp);
    }

    // ─── State mutation ───────────────────────────────────────────────────────

    private static void SetInstantWin(GameState game, PlayerState player)
    {
        game.IsGameOver = true;
        // The reason is ForumRomanum even in Imperium games, where the Forum card is the one
        // checked.
        game.EndReason = GameEndReason.ForumRomanum;
        game.InstantWinnerIndex = player.PlayerIndex;
    }
}
