/*
 * Checks how games end and are scored. Separate tests cover an empty deck at cleanup, the last
 * in-town site, a completed Catacomb, Forum wins, surrender, merchant bonuses, tiebreaks and
 * training scoring. State is built with Table helpers, changed through TurnManager,
 * ActionDispatcher or direct list edits, and read back through EndReason and ScoreCalculator.
 */
using GloryToRome.Engine.Models;
using static GloryToRome.Tests.Engine.Table;

namespace GloryToRome.Tests.Engine;

public class EndAndScoringTests
{
    /// <summary>
    /// One whole turn in which the leader thinks, so only the end checks of cleanup act.
    /// </summary>
    private static void Cleanup(GameState game)
    {
        var turns = new TurnManager(game);
        turns.StartTurn();
        turns.RecordLeaderChoice(LeaderChoice.Think);
        turns.ExecuteCleanup();
    }

    [Fact]
    public void AnEmptyDeckEndsTheGameAtCleanup()
    {
        var game = Game();
        // A cleanup with cards left in the deck must not end the game.
        Cleanup(game);
        Assert.False(game.IsGameOver);

        game.Deck.Clear();
        Cleanup(game);

        Assert.Equal(GameEndReason.DeckExhausted, game.EndReason);
    }

    [Fact]
    public void TakingTheLastInTownSiteEndsTheGame()
    {
        var game = Game();
        var player = game.Players[0];
        // Every in-town site except Rubble is drained, then one Rubble is taken, so laying the
        // Bar, a Rubble foundation, takes the last in-town site.
        foreach (var material in Enum.GetValues<Material>().Where(m => m != Material.Rubble))
            while (game.Sites.IsInTownAvailable(material))
                game.Sites.TakeInTownSite(material);
        game.Sites.TakeInTownSite(Material.Rubble);
        var last = C(CardName.Bar);
        player.Hand.Add(last);

        new ActionDispatcher().Dispatch(Role.Craftsman, game, player,
            new ActionContext { ChosenCard = last, BuildMode = BuildMode.LayFoundation });

        Assert.Equal(GameEndReason.SitesExhausted, game.EndReason);
    }

    [Fact]
    public void CompletingACatacombEndsTheGameAndItIsScored()
    {
        var game = Game();
        var player = game.Players[0];
        var catacomb = C(CardName.Catacomb);
        player.Hand.Add(catacomb);
        var dispatcher = new ActionDispatcher();
        // Laying the Catacomb as a foundation, then three Villas (stone) added as materials
        // complete it.
        dispatcher.Dispatch(Role.Craftsman, game, player, new ActionContext { ChosenCard = catacomb, BuildMode = BuildMode.LayFoundation });
        var structure = player.Structures[0];

        for (var i = 0; i < 3; i++)
        {
            var stone = C(CardName.Villa);
            player.Hand.Add(stone);
            dispatcher.Dispatch(Role.Craftsman, game, player,
                new ActionContext { ChosenCard = stone, BuildMode = BuildMode.AddMaterial, TargetStructure = structure });
        }

        Assert.Equal(GameEndReason.Catacomb, game.EndReason);
        var result = ScoreCalculator.Calculate(game, isTrainingGame: false);
        Assert.Equal(0, result.WinnerIndex);
        // The completed Catacomb is scored, and player 0 wins with 5 VP.
        Assert.Equal(5, result.PlayerScores[0].TotalVp);
    }

    [Theory]
    [InlineData(GameVersion.Imperium, CardName.Forum, false)]
    [InlineData(GameVersion.Republic, CardName.ForumRomanum, true)]
    public void AForumWinsWithAClientOfEachRole(GameVersion version, CardName forum, bool needsMaterials)
    {
        // The Imperium Forum wins on clients of every role alone; the Republic ForumRomanum also
        // needs matching stockpile materials.
        var game = Game(version: version);
        var player = game.Players[1];
        Build(game, player, forum);
        // Six clients, one per role.
        player.Clientele.AddRange([C(CardName.Bar), C(CardName.Dock), C(CardName.Gate), C(CardName.Wall), C(CardName.Villa), C(CardName.Temple)]);

        Assert.Equal(!needsMaterials, ForumWinChecker.Check(game, player));
        // The same six cards are added to the stockpile as well to meet the material condition.
        player.Stockpile.AddRange(player.Clientele);
        ForumWinChecker.Check(game, player);

        Assert.Equal(GameEndReason.ForumRomanum, game.EndReason);
        // Both variants end with the same reason and player 1 as the winner.
        Assert.Equal(1, ScoreCalculator.Calculate(game, isTrainingGame: false).WinnerIndex);
    }

    [Fact]
    public void ScoresAddInfluenceVaultAndMerchantBonusesOfThreeForTheSoleLeader()
    {
        var game = Game(players: 3);
        game.Players[0].Vault.AddRange([C(CardName.Villa), C(CardName.Villa), C(CardName.Bar)]);
        game.Players[1].Vault.Add(C(CardName.Villa));
        game.Players[2].Vault.Add(C(CardName.Road));
        game.IsGameOver = true;
        game.EndReason = GameEndReason.DeckExhausted;

        // Trace for player 0: the vault holds 3 + 3 + 1 = 7 and the sole stone lead adds 3, so
        // with 2 influence the total is 12.
        var scores = ScoreCalculator.Calculate(game, isTrainingGame: false).PlayerScores;

        // Stone (3 VP each) goes to player 0 alone; Rubble is tied, so no one gets it.
        Assert.Equal((7, 3, 12), (scores[0].VaultVp, scores[0].MerchantBonusVp, scores[0].TotalVp));
        Assert.Equal(0, scores[2].MerchantBonusVp);
    }

    [Fact]
    public void TiesGoToMoreCardsInHandThenToTheSeatNearestTheLeader()
    {
        var game = Game(players: 3);
        game.IsGameOver = true;
        game.EndReason = GameEndReason.DeckExhausted;
        // Players 1 and 2 tie on score and on one card in hand, so the seat nearest the leader,
        // the leader at seat 2, wins.
        game.LeaderIndex = 2;
        game.Players[1].Hand.Add(C(CardName.Bar));
        game.Players[2].Hand.Add(C(CardName.Bar));

        var result = ScoreCalculator.Calculate(game, isTrainingGame: false);
        Assert.True(result.IsTiebreak);
        Assert.Equal(2, result.WinnerIndex);

        // A second card gives player 1 the lead on hand size, which comes before position.
        game.Players[1].Hand.Add(C(CardName.Bar));
        Assert.Equal(1, ScoreCalculator.Calculate(game, isTrainingGame: false).WinnerIndex);
    }

    [Fact]
    public void ATrainingGameHasNoPowersAndScoresNoBuildingVp()
    {
        // Game with powers off, so the Insula does not raise the client limit above influence.
        var training = Game(powers: false);
        Build(training, training.Players[0], CardName.Insula);
        Build(training, training.Players[0], CardName.Statue);
        training.IsGameOver = true;
        training.EndReason = GameEndReason.DeckExhausted;

        Assert.Equal(training.Players[0].Influence, training.Powers.GetMaxClientele(training.Players[0]));
        // The same board scores 0 building VP when scored as a training game and 3 when not.
        Assert.Equal(0, ScoreCalculator.Calculate(training, isTrainingGame: !training.BuildingPowersEnabled).PlayerScores[0].BuildingBonusVp);
        Assert.Equal(3, ScoreCalculator.Calculate(training, isTrainingGame: false).PlayerScores[0].BuildingBonusVp);
    }

    [Fact]
    public void SurrenderNamesAnInstantWinnerWithoutScoring()
    {
        var game = Game();
        // Index 2 is outside a two-player game.
        Assert.Throws<ArgumentOutOfRangeException>(() => SurrenderHandler.Execute(game, 2));

        SurrenderHandler.Execute(game, 1);

        var result = ScoreCalculator.Calculate(game, isTrainingGame: false);
        Assert.Equal((1, GameEndReason.Surrender), (result.WinnerIndex, result.EndReason));
        // Surrender names the winner directly, so no player scores are built.
        Assert.Empty(result.PlayerScores);
    }

    [Fact]
    public void ACardWhoseRoleOrValueIsNotItsMaterialsIsInvalid()
    {
        // Each card is wrong in one field only: a Rubble card must be a Laborer, and with value 1
        // rather than 3.
        Assert.Throws<InvalidOperationException>(() => new CardData { Name = CardName.Bar, Material = Material.Rubble, Role = Role.Patron, Value = 1 }.Validate());
        Assert.Throws<InvalidOperationException>(() => new CardData { Name = CardName.Bar, Material = Material.Rubble, Role = Role.Laborer, Value = 3 }.Validate());
        // Every card in the Imperium order deck has its own Id, and the deck holds 144 cards.
        Assert.Equal(144, DeckFactory.CreateOrderDeck(GameVersion.Imperium).Select(c => c.Id).Distinct().Count());
    }
}
