/*
 * Exercises one role action at a time through ActionDispatcher on a fresh two-player game. Act
 * always plays for player 0, and Neighbour is player 1. Each test sets hands, pool and stockpile
 * directly, performs the role, then checks where cards moved, what the action returned, and what
 * refusals left untouched.
 */
using System.Text.RegularExpressions;
using GloryToRome.Console;
using GloryToRome.Engine.Models;
using GloryToRome.Tests.Console;
using static GloryToRome.Tests.Engine.Table;

namespace GloryToRome.Tests.Engine;

public class RoleActionTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test starts with its own game.
    /// </summary>
    private readonly GameState _game = Game();
    private PlayerState Me => _game.Players[0];
    private PlayerState Neighbour => _game.Players[1];

    /// <summary>
    /// A new dispatcher per call, so no state carries between actions through it.
    /// </summary>
    private ActionResult Act(Role role, ActionContext context) => new ActionDispatcher().Dispatch(role, _game, Me, context);

    [Fact]
    public void LaborerTakesAPoolCardIntoTheStockpile()
    {
        var card = C(CardName.Bar);
        _game.Pool.Add(card);

        Assert.Equal(ActionResult.Performed, Act(Role.Laborer, new ActionContext { ChosenCard = card }));

        Assert.Equal([card], Me.Stockpile);
        Assert.Empty(_game.Pool);
        // A Laborer with no chosen card returns Skipped rather than throwing.
        Assert.Equal(ActionResult.Skipped, Act(Role.Laborer, new ActionContext()));

        // With a Dock, a Jack from hand is refused before the pool card moves.
        Build(_game, Me, CardName.Dock);
        var second = C(CardName.Road);
        var jack = Jack();
        _game.Pool.Add(second);
        Me.Hand.Add(jack);
        Assert.Throws<InvalidOperationException>(() => Act(Role.Laborer, new ActionContext { ChosenCard = second, DockHandCard = jack }));
        Assert.Equal([card], Me.Stockpile);
        Assert.Equal([jack], Me.Hand);
    }

    [Fact]
    public void PatronHiresAPoolCardUntilTheClienteleIsFull()
    {
        // At starting influence two clients fill the clientele, so the third hire throws.
        var cards = Enumerable.Range(0, 3).Select(_ => C(CardName.Bar)).ToList();
        _game.Pool.AddRange(cards);

        Act(Role.Patron, new ActionContext { ChosenCard = cards[0] });
        Act(Role.Patron, new ActionContext { ChosenCard = cards[1] });

        Assert.Equal(cards.Take(2), Me.Clientele);
        Assert.Throws<InvalidOperationException>(() => Act(Role.Patron, new ActionContext { ChosenCard = cards[2] }));
    }

    [Fact]
    public void MerchantMovesAStockpileCardToTheVaultUntilItIsFull()
    {
        // The vault fills after two cards at this influence as well.
        var cards = Enumerable.Range(0, 3).Select(_ => C(CardName.Bar)).ToList();
        Me.Stockpile.AddRange(cards);

        Act(Role.Merchant, new ActionContext { ChosenCard = cards[0] });
        Act(Role.Merchant, new ActionContext { ChosenCard = cards[1] });

        Assert.Equal(cards.Take(2), Me.Vault);
        Assert.Throws<InvalidOperationException>(() => Act(Role.Merchant, new ActionContext { ChosenCard = cards[2] }));

        // A Basilica widens the vault, but a Jack from hand is refused before the stockpile card moves.
        Build(_game, Me, CardName.Basilica);
        var jack = Jack();
        Me.Hand.Add(jack);
        Assert.Throws<InvalidOperationException>(() => Act(Role.Merchant, new ActionContext { ChosenCard = cards[2], BasilicaHandCard = jack }));
        Assert.Equal([cards[2]], Me.Stockpile);
        Assert.Equal([jack], Me.Hand);
    }

    [Fact]
    public void CraftsmanLaysAFoundationAndArchitectCompletesItForInfluence()
    {
        var foundation = C(CardName.Insula);
        var material = C(CardName.Road);
        Me.Hand.Add(foundation);
        Me.Stockpile.Add(material);
        // The Insula foundation uses a Rubble site, so that count drops by one.
        var sitesBefore = _game.Sites.GetInTownRemaining(Material.Rubble);

        Act(Role.Craftsman, new ActionContext { ChosenCard = foundation, BuildMode = BuildMode.LayFoundation });
        var structure = Assert.Single(Me.Structures);
        Assert.Equal(sitesBefore - 1, _game.Sites.GetInTownRemaining(Material.Rubble));
        Assert.False(structure.IsComplete);

        // One Road completes the Insula, raising influence from 2 to 3.
        Act(Role.Architect, new ActionContext { ChosenCard = material, BuildMode = BuildMode.AddMaterial, TargetStructure = structure });

        Assert.True(structure.IsComplete);
        Assert.Equal(3, Me.Influence);
        // Insula's power: two more clients than influence.
        Assert.Equal(5, _game.Powers.GetMaxClientele(Me));
        Assert.IsType<StructureCompletedEvent>(_game.ActionLog.Events[^1]);
    }

    [Fact]
    public void AnArchwayPoolMaterialThatCompletesAPrisonQueuesThePrisonExchange()
    {
        // An Archway lets the Architect add a material straight from the pool.
        Build(_game, Me, CardName.Archway);
        var prison = C(CardName.Prison);
        Me.Hand.Add(prison);
        Act(Role.Craftsman, new ActionContext { ChosenCard = prison, BuildMode = BuildMode.LayFoundation });
        // Two stones are added directly, so one more from the pool completes the Prison.
        Me.Structures.Single(s => s.Name == CardName.Prison).Materials.AddRange([C(CardName.Villa), C(CardName.Villa)]);
        _game.Pool.Add(C(CardName.Villa));
        // Every prompt gets the number of the Archway line adding stone to the Prison, or an empty
        // answer when that line is absent.
        var screen = new Screen(fresh => Regex.Match(fresh, @"(\d+)\. \[Archway\] Add Stone to Prison").Groups[1].Value);

        var context = new EngineGameInput(new InputHandler(screen, screen.Output), new PlainLabelFormatter()).GetRoleActionContext(_game, Me, Role.Architect);

        Assert.True(context.UsePoolForArchitectMaterial);
        // Completing the Prison through the menu queues one exchange for later.
        Assert.Single(_game.PrisonCompletionContexts);
    }

    [Fact]
    public void AMaterialThatDoesNotMatchTheSiteIsRefused()
    {
        var foundation = C(CardName.Insula);
        var wrong = C(CardName.Dock);
        Me.Hand.AddRange([foundation, wrong]);
        // The Insula foundation is laid first so the Dock has a site to be checked against.
        Act(Role.Craftsman, new ActionContext { ChosenCard = foundation, BuildMode = BuildMode.LayFoundation });

        Assert.Throws<InvalidOperationException>(() => Act(Role.Craftsman,
            new ActionContext { ChosenCard = wrong, BuildMode = BuildMode.AddMaterial, TargetStructure = Me.Structures[0] }));
        // The refused card stays in hand.
        Assert.Contains(wrong, Me.Hand);
    }

    [Fact]
    public void LegionaryTakesTheDemandedMaterialFromPoolAndNeighbour()
    {
        // The Foundry in the pool and the Gate in Bob's hand match what the Academy demands; Bob's
        // Bar does not.
        var demand = C(CardName.Academy);
        var fromPool = C(CardName.Foundry);
        var fromHand = C(CardName.Gate);
        Me.Hand.Add(demand);
        _game.Pool.Add(fromPool);
        Neighbour.Hand.AddRange([fromHand, C(CardName.Bar)]);

        // Surrenders are keyed by neighbour index, here 1 for Bob.
        Act(Role.Legionary, new ActionContext { DemandCards = [demand], NeighborSurrenders = new() { [1] = [fromHand] } });

        // The pool card is taken before the neighbour's card.
        Assert.Equal([fromPool, fromHand], Me.Stockpile);
        var resolution = _game.LastLegionaryResolution!;
        Assert.True(resolution.PoolResults.Single().Taken);
        Assert.False(resolution.NeighborResults.Single().Protected);
    }

    [Fact]
    public void ANeighbourMustSurrenderWhatTheyHold()
    {
        var demand = C(CardName.Academy);
        var fromPool = C(CardName.Foundry);
        Me.Hand.Add(demand);
        _game.Pool.Add(fromPool);
        Neighbour.Hand.Add(C(CardName.Gate));

        // Bob holds a matching card but none is surrendered, so the action throws and the pool
        // card stays too.
        Assert.Throws<InvalidOperationException>(() => Act(Role.Legionary, new ActionContext { DemandCards = [demand] }));
        Assert.Equal([fromPool], _game.Pool);
        Assert.Empty(Me.Stockpile);
    }

    [Fact]
    public void PalisadeProtectsUnlessTheAttackerHasABridgeAndWallAlwaysProtects()
    {
        Build(_game, Neighbour, CardName.Palisade);
        var brick = C(CardName.Gate);
        Neighbour.Hand.Add(brick);
        var demand = C(CardName.Academy);
        Me.Hand.Add(demand);

        // Bob's Palisade protects him, so his Gate stays in hand.
        Act(Role.Legionary, new ActionContext { DemandCards = [demand] });
        var result = _game.LastLegionaryResolution!.NeighborResults.Single();
        Assert.True(result.Protected);
        Assert.Contains(brick, Neighbour.Hand);

        // Once the attacker has a Bridge the Palisade no longer defends, but a Wall defends even
        // so.
        Build(_game, Me, CardName.Bridge);
        Assert.False(_game.Powers.CanDefendLegionary(Neighbour, Me));
        Build(_game, Neighbour, CardName.Wall);
        Assert.True(_game.Powers.CanDefendLegionary(Neighbour, Me));
    }
}
