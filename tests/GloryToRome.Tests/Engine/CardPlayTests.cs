/*
 * Exercises how plays are validated and taken: CardPlayValidator checks leads, follows, petitions
 * and Palace plays per game version, and EngineGameInput builds the leader and follower menus.
 * TurnManager moves a turn through its phases as choices are recorded. Table's C, Jack, Game and
 * Build set up the cards and states.
 */
using System.Text.RegularExpressions;
using GloryToRome.Console;
using GloryToRome.Engine.Models;
using GloryToRome.Tests.Console;
using static GloryToRome.Tests.Engine.Table;

namespace GloryToRome.Tests.Engine;

public class CardPlayTests
{
    [Fact]
    public void PetitionNeedsTwoCardsInRepublicAndThreeInImperium()
    {
        // The resolved role is the one declared for the petition, not a role of either card.
        var two = new List<Card> { C(CardName.Bar), C(CardName.Insula) };
        Assert.Equal(Role.Patron, CardPlayValidator.ValidateAndResolveLead(two, Role.Patron, GameVersion.Republic, PlayKind.Petition));
        // Imperium refuses the same two cards, because a petition there needs three.
        Assert.ThrowsAny<ArgumentException>(() => CardPlayValidator.ValidateAndResolveLead(two, Role.Patron, GameVersion.Imperium, PlayKind.Petition));
        var three = two.Append(C(CardName.Road)).ToList();
        Assert.Equal(Role.Patron, CardPlayValidator.ValidateAndResolveLead(three, Role.Patron, GameVersion.Imperium, PlayKind.Petition));
        // Circus allows two cards in Imperium and still accepts three.
        Assert.Equal(Role.Patron, CardPlayValidator.ValidateAndResolveLead(two, Role.Patron, GameVersion.Imperium, PlayKind.Petition, circusAllowed: true));
        Assert.Equal(Role.Patron, CardPlayValidator.ValidateAndResolveLead(three, Role.Patron, GameVersion.Imperium, PlayKind.Petition, circusAllowed: true));
        // The count is right for Republic, so the refusal here comes from the cards themselves.
        Assert.ThrowsAny<ArgumentException>(() => CardPlayValidator.ValidateAndResolveLead(
            [C(CardName.Bar), C(CardName.Dock)], Role.Patron, GameVersion.Republic, PlayKind.Petition));
    }

    [Theory]
    [InlineData(GameVersion.Republic, true)]
    [InlineData(GameVersion.Imperium, false)]
    public void TheLeaderIsOfferedAPetitionOnlyWithTheVersionsCount(GameVersion version, bool offered)
    {
        var game = Game(version: version);
        game.Players[0].Hand.AddRange([C(CardName.Bar), C(CardName.Insula)]);
        var channel = new RecordingChannel();

        // RecordingChannel answers only ChooseZeroBased, so the leader decision must build its
        // menu that way; the labels it offered are kept for the assert.
        new EngineGameInput(channel, new PlainLabelFormatter()).GetLeaderDecision(game, game.Players[0]);

        // A two-card petition is offered only in Republic, where two cards are enough.
        Assert.Equal(offered, channel.Labels.Any(l => l.StartsWith("Petition: play 2")));
    }

    [Fact]
    public void PalacePlaysNeedAPalaceAndLeadTheCardsRole()
    {
        // Without palaceAllowed the play is refused. With it, the result is Craftsman even though
        // Patron was declared, so the cards' role wins over the declaration.
        var cards = new List<Card> { C(CardName.Dock), C(CardName.Market), Jack() };
        Assert.ThrowsAny<ArgumentException>(() => CardPlayValidator.ValidateAndResolveLead(cards, null, GameVersion.Republic, PlayKind.Palace));
        Assert.Equal(Role.Craftsman, CardPlayValidator.ValidateAndResolveLead(cards, Role.Patron, GameVersion.Republic, PlayKind.Palace, palaceAllowed: true));
        // A pair without a shared role is refused even with a Palace.
        Assert.ThrowsAny<ArgumentException>(() => CardPlayValidator.ValidateAndResolveLead(
            [C(CardName.Dock), C(CardName.Bar)], null, GameVersion.Republic, PlayKind.Palace, palaceAllowed: true));
    }

    [Fact]
    public void WithACraneAPalaceFollowOfAnArchitectMayPickCardsOfAnyRole()
    {
        var game = Game();
        var player = game.Players[1];
        Build(game, player, CardName.Palace);
        Build(game, player, CardName.Crane);
        var cards = new List<Card> { C(CardName.Bar), C(CardName.Dock) };
        player.Hand.AddRange(cards);
        // An Architect lead, to show the Crane lets Palace followers use cards of any role.
        game.CurrentLedRole = Role.Architect;
        // At "Choose:" the reply is the number printed before "Palace: follow"; every other prompt
        // gets "1 2", selecting both hand cards.
        var screen = new Screen(fresh => fresh.Contains("Choose:") ? Regex.Match(fresh, @"(\d+)\. Palace: follow").Groups[1].Value : "1 2");

        var (choice, played, kind) = new EngineGameInput(new InputHandler(screen, screen.Output), new PlainLabelFormatter()).GetFollowDecision(game, player);

        Assert.Equal((FollowChoice.Follow, PlayKind.Palace), (choice, kind));
        // Both cards come back in hand order even though neither needs to match the Architect
        // role.
        Assert.Equal(cards, played);
    }

    [Fact]
    public void AJackLeadsTheDeclaredRoleAndFollowsAnyRole()
    {
        // A lone Jack needs a declared role to lead.
        Assert.ThrowsAny<ArgumentException>(() => CardPlayValidator.ValidateAndResolveLead([Jack()], null, GameVersion.Republic));
        Assert.Equal(Role.Merchant, CardPlayValidator.ValidateAndResolveLead([Jack()], Role.Merchant, GameVersion.Republic));
        // Following with a Jack passes for any led role; not throwing is the check.
        CardPlayValidator.ValidateAndResolveFollow([Jack()], Role.Legionary, GameVersion.Republic);
        Assert.ThrowsAny<ArgumentException>(() => CardPlayValidator.ValidateAndResolveFollow([C(CardName.Bar)], Role.Legionary, GameVersion.Republic));
    }

    [Fact]
    public void ALeaderWhoThinksPlaysNoCardAndTheTurnGoesToCleanup()
    {
        var game = Game();
        // StartTurn must come before choices are recorded.
        var turns = new TurnManager(game);
        turns.StartTurn();

        turns.RecordLeaderChoice(LeaderChoice.Think);

        // A thinking leader skips straight to Cleanup without placing a camp card.
        Assert.Equal(TurnPhase.Cleanup, turns.State.Phase);
        Assert.Empty(game.Players[0].CampCards);
    }

    [Fact]
    public void FollowersAndMatchingClientsMakeTheActionQueue()
    {
        var game = Game(players: 3);
        var (leader, follower, thinker) = (game.Players[0], game.Players[1], game.Players[2]);
        var lead = C(CardName.Bar);
        var follow = C(CardName.Road);
        leader.Hand.Add(lead);
        follower.Hand.Add(follow);
        // The follower and the thinker each hold an Insula client, which matches the led role.
        follower.Clientele.Add(C(CardName.Insula));
        thinker.Clientele.Add(C(CardName.Insula));
        var turns = new TurnManager(game);
        turns.StartTurn();

        // One card listed twice is not two cards from the hand.
        Assert.Throws<InvalidOperationException>(() => turns.RecordLeaderChoice(LeaderChoice.Lead, [lead, lead], Role.Laborer, PlayKind.Petition));
        turns.RecordLeaderChoice(LeaderChoice.Lead, [lead]);
        turns.RecordFollowChoice(1, FollowChoice.Follow, [follow]);
        turns.RecordFollowChoice(2, FollowChoice.Think);

        Assert.Equal(TurnPhase.ActionPhase, turns.State.Phase);
        // Queue counts per seat: the leader 1, the follower 2 (following plus the client), and the
        // thinker 1 (the client alone).
        Assert.Equal([1, 2, 1], game.CurrentActionQueue!.Select(e => e.Count));
        Assert.Contains(lead, leader.CampCards);
    }

    /// <summary>
    /// A stub channel where ChooseZeroBased records labels and picks the first option, optional and
    /// yes/no answers are null and false, and calls a test must not reach throw
    /// NotSupportedException.
    /// </summary>
    private sealed class RecordingChannel : IPlayerInputChannel
    {
        public List<string> Labels { get; } = [];
        public void SetCurrentGame(GameState game) { }
        public T ChooseOne<T>(string prompt, List<(string label, T value)> options) => throw new NotSupportedException();
        public T ChooseZeroBased<T>(string prompt, List<(string label, T value)> options)
        {
            Labels.AddRange(options.Select(o => o.label));
            return options[0].value;
        }
        public T? ChooseOptional<T>(string prompt, List<(string label, T value)> options, string skipLabel = "Skip / Pass") where T : class => null;
        public List<T> ChooseMultiple<T>(string prompt, List<(string label, T value)> options, int count) => throw new NotSupportedException();
        public List<T> ChooseMultiple<T>(string prompt, List<(string label, T value)> options, int min, int max) => throw new NotSupportedException();
        public bool Confirm(string prompt) => false;
        public void PressEnter(string message) { }
        public void Notice(string message) { }
        public void RefreshView(GameState game, PlayerState player, TurnPhase phase) { }
    }
}
