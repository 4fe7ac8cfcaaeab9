/*
 * Drives every player decision through an input channel and hands each answer back to the engine
 * as a tuple, a ThinkerOption, a card list or an ActionContext. Most methods build a list of label
 * and delegate pairs, ask the channel for one, then run the returned delegate, so follow-up
 * prompts and queue writes happen only for the row that was picked. Building powers reported by
 * game.Powers either add rows or print a notice when they cannot apply. Steps that must wait, such
 * as Bath, Stairway, completion bonus, Prison, Colosseum, Domus Aurea and Senate, are pushed onto
 * queues on GameState, so the number and order of entries queued here matter to whatever reads
 * them later.
 */
using System.Linq;

namespace GloryToRome.Engine.Models;

/// <summary>
/// Holds no game state of its own: everything it reads comes from the GameState and PlayerState
/// passed to each call, and everything deferred is written back onto queues on that same GameState.
/// </summary>
public class EngineGameInput : IGameInput
{
    /// <summary>
    /// All prompts, notices and selections go through this channel. Its choose methods return the
    /// value paired with the picked label, and this class treats a null from ChooseOptional as the
    /// skip entry.
    /// </summary>
    private readonly IPlayerInputChannel _channel;
    /// <summary>
    /// Supplies every piece of label text, such as card, material, role and power-tag names, so
    /// this class never formats those names itself.
    /// </summary>
    private readonly ILabelFormatter _fmt;

    public EngineGameInput(IPlayerInputChannel channel, ILabelFormatter formatter)
    {
        _channel = channel;
        _fmt = formatter;
    }

    /// <summary>
    /// Every row carries a delegate that produces the final tuple. A null role means the led role
    /// comes from the single card played. Jack, Crane, Palace and Petition rows set the role
    /// explicitly, prompting for it where needed. The Think row sits at index 0 and returns no
    /// cards.
    /// </summary>
    public (LeaderChoice choice, List<Card>? cards, Role? role, PlayKind kind) GetLeaderDecision(GameState game, PlayerState leader)
    {
        // Called first, so every prompt below, including those run later inside the chosen
        // delegate, comes after the channel has been given this game.
        _channel.SetCurrentGame(game);
        // Each row pairs its label with a delegate, so nothing in a row's result is computed or
        // asked until that row is picked.
        var options = new List<(string, Func<(LeaderChoice, List<Card>?, Role?, PlayKind)>)>();

        options.Add(("Think (draw cards)", () => (LeaderChoice.Think, null, null, PlayKind.Single)));

        // Each card gets its own row, so two Jacks or two copies of one card appear as two rows
        // that return different card objects.
        foreach (var card in leader.Hand)
        {
            if (card.IsJack)
            {
                // The role prompt sits inside the delegate, so it appears only if this Jack row is
                // the one picked.
                options.Add(("Lead with a " + _fmt.Jack("Jack") + " (choose Role)", () =>
                {
                    var chosen = PickRole("Choose the role to lead:");
                    return (LeaderChoice.Lead, new List<Card> { card }, chosen, PlayKind.Single);
                }));
            }
            else
            {
                // The returned role is null because the card's own role is the one being led, and
                // the label shows that role in brackets.
                options.Add(($"Lead with {CardLabel(card.Name!.Value)} [{RoleLabel(card.Name!.Value.GetRole())}]", () =>
                    (LeaderChoice.Lead, new List<Card> { card }, null, PlayKind.Single)));
            }
        }

        if (game.Powers.AllowsAnyCardForArchitect(leader))
        {
            // With Crane, any non-Architect, non-Jack card can lead Architect. These cards are
            // also offered under their own roles above.
            var nonArchCards = leader.Hand.Where(c => !c.IsJack && c.Name!.Value.GetRole() != Role.Architect);
            // Cards that already have the Architect role are left out, because their plain lead
            // row above already leads Architect.
            foreach (var card in nonArchCards)
            {
                options.Add(($"Lead Architect with {CardLabel(card.Name!.Value)} [{RoleLabel(card.Name!.Value.GetRole())}] ({PowerName(CardName.Crane)})",
                    () => (LeaderChoice.Lead, new List<Card> { card }, Role.Architect, PlayKind.Single)));
            }
        }

        // Palace rows come from PalaceLeadableRoles: one row per role the hand can field with at
        // least two cards, Jacks included, plus one Jacks-only row.
        if (game.Powers.AllowPalaceMultiCardPlay(leader))
        {
            foreach (var roleOption in PalaceLeadableRoles(leader.Hand))
            {
                // roleOption is a nullable Role. The pattern { } role matches only when it has a
                // value, and the null case gets the Jacks-only label.
                var label = roleOption is { } role
                    ? $"{PowerName(CardName.Palace)}: lead multiple {RoleLabel(role)} cards (incl. {_fmt.Jack("Jacks")})"
                    : PowerName(CardName.Palace) + ": lead multiple " + _fmt.Jack("Jacks") + " (choose Role)";
                options.Add((label, () =>
                {
                    // For the Jacks-only row the role is not known yet, so the player picks it
                    // here before choosing cards. The picker then offers Jacks plus any cards of
                    // that role.
                    var r = roleOption ?? PickRole("Choose the role to lead:");
                    var cards = PickPalaceCards(leader.Hand, r);
                    return (LeaderChoice.Lead, cards, r, PlayKind.Palace);
                }));
            }
        }

        {
            // The bare block only limits the scope of required. PetitionCount gives 2 or 3, and
            // PetitionGroups keeps each role with at least that many non-Jack cards. With required
            // 3, a hand of four cards of one role and two of another yields a single group of
            // four.
            var required = PetitionCount(game, leader);
            foreach (var (role, groupCards) in PetitionGroups(leader.Hand, required))
            {
                options.Add(($"Petition: play {required} {_fmt.Times} {RoleLabel(role)} cards as {_fmt.Jack("Jack")} (choose role)",
                    () =>
                    {
                        // Cards are picked before the play-as role, and the role list offers every
                        // role, not only those in hand.
                        var cards = PickPetitionCards(groupCards, role, required);
                        var playAs = PickRole("Choose the role to play:");
                        return (LeaderChoice.Lead, cards, playAs, PlayKind.Petition);
                    }));
            }
        }

        // ChooseZeroBased returns the selected delegate, and the trailing call runs it. This is
        // how follow-up prompts such as picking a role happen only after the choice.
        return _channel.ChooseZeroBased(
            $"{_fmt.Bold(leader.Name)}, you are the Leader. Choose an action:",
            options)();
    }

    /// <summary>
    /// Mirrors GetLeaderDecision, but the led role is fixed, so no role prompt is ever shown and
    /// the tuple has no role slot.
    /// </summary>
    public (FollowChoice choice, List<Card>? cards, PlayKind kind) GetFollowDecision(GameState game, PlayerState player)
    {
        _channel.SetCurrentGame(game);
        // CurrentLedRole must already be set when a player follows. Reading .Value on a null
        // nullable throws InvalidOperationException.
        var ledRole = game.CurrentLedRole!.Value;
        // With Crane and Architect led, any non-Jack card may follow. The single-card rows, the
        // Palace count and the Palace picker below all test this in the same way.
        bool crane = game.Powers.AllowsAnyCardForArchitect(player);
        var options = new List<(string, Func<(FollowChoice, List<Card>?, PlayKind)>)>();

        options.Add(("Think (draw cards)", () => (FollowChoice.Think, null, PlayKind.Single)));

        // Jacks always qualify. Other cards need the led role unless the Crane case applies, and
        // cards that fit neither add no row.
        foreach (var card in player.Hand)
        {
            if (card.IsJack)
            {
                options.Add(("Follow with a " + _fmt.Jack("Jack"), () =>
                    (FollowChoice.Follow, new List<Card> { card }, PlayKind.Single)));
            }
            else if (card.Name!.Value.GetRole() == ledRole || (crane && ledRole == Role.Architect))
            {
                options.Add(($"Follow with {CardLabel(card.Name!.Value)} [{RoleLabel(card.Name!.Value.GetRole())}]",
                    () => (FollowChoice.Follow, new List<Card> { card }, PlayKind.Single)));
            }
        }

        // Palace follow needs at least 2 eligible cards. With Crane and Architect led, every card
        // counts as eligible.
        if (game.Powers.AllowPalaceMultiCardPlay(player) &&
            player.Hand.Count(c => c.IsJack || c.Name!.Value.GetRole() == ledRole || (crane && ledRole == Role.Architect)) >= 2)
        {
            options.Add((PowerName(CardName.Palace) + ": follow with multiple cards", () =>
            {
                // anyCard lifts the role filter in the picker, so with Crane and Architect led
                // every card in hand, Jacks included, can be chosen.
                var cards = PickPalaceCards(player.Hand, ledRole, anyCard: crane && ledRole == Role.Architect);
                return (FollowChoice.Follow, cards, PlayKind.Palace);
            }));
        }

        {
            // Petition groups are not tied to the led role here. Any role with enough cards is
            // offered, and the result carries PlayKind.Petition with no role attached.
            var required = PetitionCount(game, player);
            foreach (var (role, groupCards) in PetitionGroups(player.Hand, required))
            {
                options.Add(($"Petition: play {required} {_fmt.Times} {RoleLabel(role)} cards as {_fmt.Jack("Jack")}",
                    () =>
                    {
                        var cards = PickPetitionCards(groupCards, role, required);
                        return (FollowChoice.Follow, cards, PlayKind.Petition);
                    }));
            }
        }

        // The delegate runs right away. Only Palace and Petition rows may prompt again, for their
        // card picks.
        return _channel.ChooseZeroBased(
            $"{player.Name}, the Role is {ledRole}. Choose:",
            options)();
    }

    /// <summary>
    /// The labels depend on the current hand and refill size, but the value returned is only the
    /// ThinkerOption picked. drawCount here feeds the label alone.
    /// </summary>
    public ThinkerOption GetThinkerOption(GameState game, PlayerState player)
    {
        _channel.SetCurrentGame(game);
        // At least 1 card is always drawn. For a refill size of 5 and 4 cards in hand, draw 1.
        // When the hand is at or above refill size, Math.Max still gives 1 and the option label
        // changes to say so.
        var effectiveRefill = game.Powers.GetHandRefillSize(player);
        var drawCount = Math.Max(1, effectiveRefill - player.CardsInHand);

        // Which options exist comes from ThinkerAction.GetOptions. Each is paired with a label,
        // and any value this switch does not know throws instead of being shown without a label.
        var options = ThinkerAction.GetOptions(game).Select(opt => opt switch
        {
            ThinkerOption.TakeJack =>
                ($"Take a {_fmt.Jack("Jack")} ({game.JackPile.Count} available)", opt),
            ThinkerOption.DrawFromDeck =>
                player.CardsInHand < effectiveRefill
                    ? ($"Draw to hand size (draw {drawCount} card{(drawCount == 1 ? "" : "s")})", opt)
                    : ("Draw 1 extra card (you're at hand size)", opt),
            _ => throw new InvalidOperationException($"Unknown ThinkerOption: {opt}")
        }).ToList();

        // ChooseOne returns the ThinkerOption paired with the picked label.
        return _channel.ChooseOne("Thinker action. Choose:", options);
    }

    /// <summary>
    /// Regular role actions use this overload, which never offers Skip all remaining. Within this
    /// class, only the completion bonus burst passes true.
    /// </summary>
    public ActionContext GetRoleActionContext(GameState game, PlayerState player, Role ledRole, int? actionBudget = null)
        => GetRoleActionContext(game, player, ledRole, actionBudget, allowSkipRemaining: false);

    /// <summary>
    /// Routes to one builder per role. Only Patron, Laborer and Craftsman receive
    /// allowSkipRemaining. A bonus burst of Merchant, Architect or Legionary actions therefore has
    /// no skip-all row, and it runs until its count is used up.
    /// </summary>
    public ActionContext GetRoleActionContext(GameState game, PlayerState player, Role ledRole, int? actionBudget, bool allowSkipRemaining)
    {
        _channel.SetCurrentGame(game);
        // An enum value outside the six roles throws instead of returning an empty context.
        return ledRole switch
        {
            Role.Patron => GetPatronContext(game, player, actionBudget, allowSkipRemaining),
            Role.Laborer => GetLaborerContext(game, player, actionBudget, allowSkipRemaining),
            Role.Merchant => GetMerchantContext(game, player, actionBudget),
            Role.Craftsman => GetCraftsmanContext(game, player, actionBudget, allowSkipRemaining),
            Role.Architect => GetArchitectContext(game, player, actionBudget),
            Role.Legionary => GetLegionaryContext(game, player, actionBudget),
            _ => throw new ArgumentOutOfRangeException(nameof(ledRole))
        };
    }

    /// <summary>
    /// Builds the hire menu and runs the pick, then layers optional Bar and Aqueduct extras on top.
    /// It keeps count of the clients this one action adds, so no extra pushes the clientele past
    /// the maximum. Bath follow-ups are queued last, one per hired client.
    /// </summary>
    private ActionContext GetPatronContext(GameState game, PlayerState player, int? actionBudget = null, bool allowSkipRemaining = false)
    {
        int maxClients = game.Powers.GetMaxClientele(player);
        // When the clientele is full, no hire rows appear. The menu is then only the skip rows,
        // and Bar and Aqueduct just print notices.
        bool clienteleFull = player.Clientele.Count >= maxClients;
        // Bar needs both the power and a non-empty deck. The same flag gates the main Bar row and
        // the extra Bar prompt that follows a pool hire.
        bool canBarHire = game.Powers.CanDrawPatronFromDeck(player) && game.Deck.Count > 0;

        var options = new List<(string, Func<ActionContext>)>();

        if (!clienteleFull)
        {
            // One row per role present among the pool's non-Jack cards, and the first card of each
            // group in pool order is the one hired. Two cards of one role and one of another give
            // two rows, the first with a count note of 2.
            var poolClients = game.Pool.Where(c => !c.IsJack).GroupBy(c => c.Name!.Value.GetRole());
            foreach (var roleGroup in poolClients)
            {
                var rep = roleGroup.First();
                var role = roleGroup.Key;
                int count = roleGroup.Count();
                string countNote = count > 1 ? $" ({_fmt.Times}{count})" : "";
                options.Add(($"Hire a {RoleLabel(role)} client from pool{countNote}", () => new ActionContext
                {
                    ChosenCard = rep
                }));
            }

            if (canBarHire)
            {
                options.Add(($"{PowerTag(CardName.Bar)} Hire top card from deck as client", () => new ActionContext
                {
                    DrawPatronCardFromDeck = true
                }));
            }
        }

        // These notices explain why Bar gave no row. A full clientele is reported first, so an
        // empty deck together with a full clientele shows only the clientele note.
        if (game.Powers.CanDrawPatronFromDeck(player))
        {
            if (clienteleFull)
                NotePowerUnavailable(CardName.Bar, "clientele full - no deck hire this action.");
            else if (game.Deck.Count == 0)
                NotePowerUnavailable(CardName.Bar, "deck empty - no deck hire this action.");
        }

        // Skip is always added, so the menu is never empty, even with nothing to hire.
        options.Add(("Skip this action", () => new ActionContext()));

        if (allowSkipRemaining)
            options.Add(("Skip all remaining bonus actions", () => new ActionContext { SkipAllRemaining = true }));

        // ChooseOne hands back the delegate of the picked row, and the trailing call builds the
        // context.
        var ctx = _channel.ChooseOne(
            ActionPrompt(game, player, Role.Patron, actionBudget),
            options)();

        // Skip all remaining returns before the extras and before Bath, so nothing is queued for
        // it.
        if (ctx.SkipAllRemaining) return ctx;

        // Counts the clients this action already adds, so the Bar and Aqueduct follow-ups cannot
        // push the clientele past its maximum.
        int clientsGainedByAction = (ctx.ChosenCard != null ? 1 : 0) + (ctx.DrawPatronCardFromDeck ? 1 : 0);
        // Offered only after a pool hire, not after the Bar row or Skip. With a maximum of 3 and 1
        // client already, the pool hire makes 2, and 2 < 3, so the extra is offered. With 2
        // clients already, the hire would reach 3 and the extra is not offered.
        if (ctx.ChosenCard != null && !ctx.DrawPatronCardFromDeck && canBarHire && player.Clientele.Count + clientsGainedByAction < maxClients)
        {
            // The option's value is the string yes. Only whether the result is null matters here.
            var extraDeck = _channel.ChooseOptional(
                PowerTag(CardName.Bar) + " Also hire top card from deck as additional client?",
                new List<(string, string)> { (PowerTag(CardName.Bar) + " Draw top card from deck as client", "yes") },
                "Skip / Pass");
            if (extraDeck != null)
            {
                // A new context is built, keeping the earlier choices, instead of changing the
                // chosen one.
                ctx = new ActionContext { ChosenCard = ctx.ChosenCard, DrawPatronCardFromDeck = true, HandClientCard = ctx.HandClientCard };
                clientsGainedByAction++;
            }
        }

        // Aqueduct runs after any Bar extra and sees its count. It is also offered after Skip this
        // action, which gives a context holding only a hand client.
        if (game.Powers.CanHirePatronClientFromHand(player))
        {
            if (player.Clientele.Count + clientsGainedByAction >= maxClients)
            {
                NotePowerUnavailable(CardName.Aqueduct, "clientele full - no hand hire this action.");
            }
            else
            {
                // Jacks and the already chosen card are left out, and each remaining hand card is
                // a row of its own.
                var handClients = player.Hand
                    .Where(c => !c.IsJack && c != ctx.ChosenCard)
                    .Select(c => ($"{PowerTag(CardName.Aqueduct)} Hire {CardLabel(c)} [{RoleLabel(c.Name!.Value.GetRole())}] from hand", c))
                    .ToList();
                if (handClients.Count > 0)
                {
                    var extraHand = _channel.ChooseOptional(
                        PowerTag(CardName.Aqueduct) + " Also hire a client from hand?",
                        handClients,
                        "Skip / Pass");
                    if (extraHand != null)
                    {
                        // Rebuilt with all three hire fields, so the earlier pool and Bar choices
                        // survive.
                        ctx = new ActionContext
                        {
                            ChosenCard = ctx.ChosenCard,
                            DrawPatronCardFromDeck = ctx.DrawPatronCardFromDeck,
                            HandClientCard = extraHand
                        };
                        clientsGainedByAction++;
                    }
                }
                else
                {
                    NotePowerUnavailable(CardName.Aqueduct, "no eligible hand cards - nothing to hire this action.");
                }
            }
        }

        // One Bath action is queued per client hired in this action. Each queued action receives
        // the hired card when it resolves.
        if (player.HasCompletedStructure(CardName.Bath))
        {
            // Counts each hire source once. A pool hire plus Bar plus Aqueduct queues three
            // entries, and a skip queues none.
            int bathActions = (ctx.ChosenCard != null ? 1 : 0) + (ctx.HandClientCard != null ? 1 : 0) + (ctx.DrawPatronCardFromDeck ? 1 : 0);
            for (int i = 0; i < bathActions; i++)
            {
                // Each entry is a function of the hired client card, so whatever dequeues it
                // supplies the client that acts. The client's role decides which role menu runs.
                game.BathActionContexts.Enqueue(client =>
                {
                    var clientRole = client.Name!.Value.GetRole();
                    _channel.Notice($"{PowerTag(CardName.Bath)} {CardLabel(client)} ({RoleLabel(clientRole)}) may perform one action:");
                    // A budget of 1 gives a single action. A Bath client with the Patron role
                    // comes back through GetPatronContext, so a hire made by that client can queue
                    // further Bath entries.
                    return GetRoleActionContext(game, player, clientRole, actionBudget: 1);
                });
            }
        }

        return ctx;
    }

    /// <summary>
    /// Builds the Laborer menu from the pool, grouped by material, then offers a Dock hand card on
    /// top of whatever was picked.
    /// </summary>
    private ActionContext GetLaborerContext(GameState game, PlayerState player, int? actionBudget = null, bool allowSkipRemaining = false)
    {
        var options = new List<(string, Func<ActionContext>)>();

        // Pool cards are grouped by material, and the first card of each group is the one taken.
        // Three pool cards of one material give one row with a count note of 3.
        var byMat = game.Pool.Where(c => !c.IsJack).GroupBy(c => c.Name!.Value.GetMaterial());
        foreach (var matGroup in byMat)
        {
            var rep = matGroup.First();
            var mat = matGroup.Key;
            int count = matGroup.Count();
            string countNote = count > 1 ? $" ({_fmt.Times}{count})" : "";
            options.Add(($"Take {MatLabel(mat)} from pool to stockpile{countNote}",
                () => new ActionContext { ChosenCard = rep }));
        }

        // Skip is always present, so an empty pool still yields a menu.
        options.Add(("Skip this action", () => new ActionContext()));

        if (allowSkipRemaining)
            options.Add(("Skip all remaining bonus actions", () => new ActionContext { SkipAllRemaining = true }));

        var ctx = _channel.ChooseOne(
            ActionPrompt(game, player, Role.Laborer, actionBudget),
            options)();

        // Skip all remaining returns here, before the Dock prompt.
        if (ctx.SkipAllRemaining) return ctx;

        // Dock is offered even after Skip this action. In that case the returned context has a
        // DockHandCard and no pool card.
        if (game.Powers.CanStockpileFromHand(player))
        {
            // Excludes Jacks and the pool card just chosen, which leaves every other hand card as
            // a candidate.
            var handCards = player.Hand
                .Where(c => !c.IsJack && c != ctx.ChosenCard)
                .Select(c => ($"{PowerTag(CardName.Dock)} Also stockpile {CardLabel(c)} [{MatLabel(c.Name!.Value.GetMaterial())}] from hand", c))
                .ToList();
            if (handCards.Count > 0)
            {
                var extra = _channel.ChooseOptional(PowerTag(CardName.Dock) + " Also take a card from hand to stockpile?", handCards, "Skip / Pass");
                // When a hand card is also stockpiled, a new context is returned carrying both the
                // pool card and the hand card.
                if (extra != null) return new ActionContext { ChosenCard = ctx.ChosenCard, DockHandCard = extra };
            }
            else
            {
                NotePowerUnavailable(CardName.Dock, "no eligible hand cards - nothing to stockpile this action.");
            }
        }

        return ctx;
    }

    /// <summary>
    /// Builds the Merchant menu from the stockpile, with Atrium drawing from the deck, then lets
    /// Basilica vault a hand card on top while room remains.
    /// </summary>
    private ActionContext GetMerchantContext(GameState game, PlayerState player, int? actionBudget = null)
    {
        int maxVault = game.Powers.GetMaxVault(player);
        // A full vault removes all stockpile and Atrium rows, leaving Skip and the Basilica check.
        bool vaultFull = player.Vault.Count >= maxVault;

        var options = new List<(string, Func<ActionContext>)>();

        if (!vaultFull)
        {
            // Unlike the Patron and Laborer menus, stockpile cards are not grouped here: each card
            // is a row of its own.
            foreach (var card in player.Stockpile)
            {
                options.Add((
                    "Vault " + MatLabel(card.Name!.Value.GetMaterial()) + " from stockpile: " + CardLabel(card),
                    () => new ActionContext { ChosenCard = card }));
            }

            // Atrium needs room, the power and at least one deck card. Otherwise one of the
            // notices below explains why it is missing.
            if (game.Powers.CanDrawMerchantFromDeck(player) && game.Deck.Count > 0)
            {
                options.Add((PowerTag(CardName.Atrium) + " Vault top card from deck", () => new ActionContext { DrawMerchantCardFromDeck = true }));
            }
        }

        if (game.Powers.CanDrawMerchantFromDeck(player))
        {
            if (vaultFull)
                NotePowerUnavailable(CardName.Atrium, "vault full - no deck vault this action.");
            else if (game.Deck.Count == 0)
                NotePowerUnavailable(CardName.Atrium, "deck empty - no deck vault this action.");
        }

        options.Add(("Skip this action", () => new ActionContext()));

        var ctx = _channel.ChooseOne(
            ActionPrompt(game, player, Role.Merchant, actionBudget),
            options)();

        // The vault count is checked again including this action's own vaulting, so Basilica
        // cannot add a card beyond the maximum.
        bool vaultedByAction = ctx.ChosenCard != null || ctx.DrawMerchantCardFromDeck;
        // With a maximum of 2 and 1 card in the vault, vaulting now makes 2, which is not below 2,
        // so Basilica is only noted as unavailable.
        bool vaultStillAvailable = player.Vault.Count + (vaultedByAction ? 1 : 0) < maxVault;

        if (game.Powers.CanVaultFromHand(player))
        {
            if (!vaultStillAvailable)
            {
                NotePowerUnavailable(CardName.Basilica, "vault full - no hand vault this action.");
            }
            else
            {
                // Basilica is also offered after Skip this action, so its result may carry only a
                // hand card.
                var handCards = player.Hand
                    .Where(c => !c.IsJack && c != ctx.ChosenCard)
                    .Select(c => ($"{PowerTag(CardName.Basilica)} Also vault {CardLabel(c)} [{MatLabel(c.Name!.Value.GetMaterial())}] from hand", c))
                    .ToList();
                if (handCards.Count > 0)
                {
                    var extra = _channel.ChooseOptional("[Basilica] Also vault a card from hand?", handCards, "Skip / Pass");
                    // The new context keeps the stockpile card and the Atrium flag while adding
                    // the hand card.
                    if (extra != null) return new ActionContext { ChosenCard = ctx.ChosenCard, DrawMerchantCardFromDeck = ctx.DrawMerchantCardFromDeck, BasilicaHandCard = extra };
                }
                else
                {
                    NotePowerUnavailable(CardName.Basilica, "no eligible hand cards - nothing to vault this action.");
                }
            }
        }

        return ctx;
    }

    /// <summary>
    /// Craftsman builds from the hand. It offers in-town foundations, then out-of-town ones, then
    /// materials for incomplete structures, Scriptorium completions and the Fountain draw. Each
    /// row's delegate queues bonus or Prison follow-ups only when that row is picked.
    /// </summary>
    private ActionContext GetCraftsmanContext(GameState game, PlayerState player, int? actionBudget = null, bool allowSkipRemaining = false)
    {
        // remaining decides whether a two-action out-of-town foundation fits this turn, and it is
        // passed on to the Fountain menu for the same test.
        int remaining = EffectiveRemaining(game, player, actionBudget);
        var options = new List<(string, Func<ActionContext>)>();

        // Jacks are filtered out here and in every hand loop below, so they never lay a foundation
        // or serve as material.
        foreach (var card in player.Hand.Where(c => !c.IsJack))
        {
            CardName cardName = card.Name!.Value;
            Material mat = cardName.GetMaterial();

            // A building the player already holds as a foundation or structure gets no foundation
            // row.
            if (!player.HasFoundationOrStructure(cardName))
            {
                // When game.Powers allows any site for this card, which the label tags with
                // Statue, there is one row per material whose in-town site is still available.
                // Otherwise only the site of the card's own material counts.
                if (game.Powers.AllowAnySiteMaterial(player, cardName))
                {
                    foreach (var siteMaterial in Enum.GetValues<Material>().Where(m => game.Sites.IsInTownAvailable(m)))
                    {
                        options.Add(($"{PowerTag(CardName.Statue)} Lay Foundation: {CardLabel(card)} on {MatLabel(siteMaterial)} site",
                            () => new ActionContext
                            {
                                ChosenCard = card,
                                BuildMode = BuildMode.LayFoundation,
                                OverrideSiteMaterial = siteMaterial
                            }));
                    }
                }
                else if (game.Sites.IsInTownAvailable(mat))
                {
                    options.Add(($"Lay Foundation: {CardLabel(card)} (in-town {MatLabel(mat)} site)",
                        () => new ActionContext { ChosenCard = card, BuildMode = BuildMode.LayFoundation }));
                }
            }
        }

        // Out-of-Town foundations (require 2 actions, or 1 with Tower)
        bool towerSingleAction = game.Powers.AllowSingleActionOutOfTown(player);
        // The same cards are checked again for out-of-town sites. Tower makes these a single
        // action. Without Tower a row appears only when at least 2 actions remain, so with 1
        // remaining no out-of-town row is shown.
        foreach (var card in player.Hand.Where(c => !c.IsJack))
        {
            CardName cardName = card.Name!.Value;
            Material mat = cardName.GetMaterial();

            if (!player.HasFoundationOrStructure(cardName))
            {
                if (game.Powers.AllowAnySiteMaterial(player, cardName))
                {
                    foreach (var siteMaterial in Enum.GetValues<Material>().Where(m => game.Sites.IsOutOfTownAvailable(m)))
                    {
                        if (towerSingleAction)
                        {
                            options.Add(($"{PowerTag(CardName.Statue)} {PowerTag(CardName.Tower)} Lay Out-of-Town Foundation: {CardLabel(card)} on {MatLabel(siteMaterial)} site (single action)",
                                () => new ActionContext
                                {
                                    ChosenCard = card,
                                    BuildMode = BuildMode.LayFoundation,
                                    IsOutOfTownSite = true,
                                    UseOutOfTownSingleAction = true,
                                    OverrideSiteMaterial = siteMaterial
                                }));
                        }
                        else if (remaining >= 2)
                        {
                            options.Add(($"{PowerTag(CardName.Statue)} Lay Out-of-Town Foundation: {CardLabel(card)} on {MatLabel(siteMaterial)} site (uses 2 actions)",
                                () => new ActionContext
                                {
                                    ChosenCard = card,
                                    BuildMode = BuildMode.LayFoundation,
                                    IsOutOfTownSite = true,
                                    OverrideSiteMaterial = siteMaterial
                                }));
                        }
                    }
                }
                else if (game.Sites.IsOutOfTownAvailable(mat))
                {
                    if (towerSingleAction)
                    {
                        options.Add(($"{PowerTag(CardName.Tower)} Lay Out-of-Town Foundation: {CardLabel(card)} (single action)",
                            () => new ActionContext { ChosenCard = card, BuildMode = BuildMode.LayFoundation, IsOutOfTownSite = true, UseOutOfTownSingleAction = true }));
                    }
                    else if (remaining >= 2)
                    {
                        options.Add(($"Lay Out-of-Town Foundation: {CardLabel(card)} (uses 2 actions)",
                            () => new ActionContext { ChosenCard = card, BuildMode = BuildMode.LayFoundation, IsOutOfTownSite = true }));
                    }
                }
            }
        }

        // Every pair of incomplete structure and non-Jack hand card is checked, so one card can
        // appear once for each structure it fits.
        foreach (var structure in player.GetIncompleteStructures())
        {
            foreach (var card in player.Hand.Where(c => !c.IsJack))
            {
                CardName cardName = card.Name!.Value;
                var mat = cardName.GetMaterial();
                // A card fits when its material matches the site or a power reports it can be used
                // there. In the second case the label names the enabling buildings through
                // PowerOverridePrefix.
                if (mat == structure.SiteMaterial || game.Powers.CanUseMaterial(player, card, structure))
                {
                    // A structure completes when it reaches its site value. For example, 2
                    // materials on a site of value 3 becomes 3 out of 3 with this card.
                    bool completes = structure.Materials.Count + 1 >= structure.SiteValue;
                    var completionSuffix = completes ? _fmt.Bold(" - completes it!") : $" ({structure.Materials.Count}/{structure.SiteValue} -> {structure.Materials.Count + 1}/{structure.SiteValue})";
                    // Bonus follow-ups are flagged only when this card completes a structure that
                    // has a Thinker or role completion bonus.
                    bool giveBonus = completes && (game.Powers.HasThinkerCompletionBonus(structure.Name) || game.Powers.GetCompletionBonusRole(structure.Name) != null);
                    // Completing Prison also queues a steal prompt. Unlike the bonus, this needs
                    // no completion bonus power.
                    bool isPrison = completes && structure.Name == CardName.Prison;
                    var overridePrefix = PowerOverridePrefix(game, player, card, structure);
                    options.Add(($"{overridePrefix}Add {MatLabel(mat)} to {StructLabel(structure)}: {CardLabel(card)}{completionSuffix}",
                        () =>
                        {
                            // Bonus and Prison follow-ups are queued only when this option is
                            // picked, not when the menu is built.
                            if (giveBonus) EnqueueCompletionBonuses(game, player, structure);
                            if (isPrison) EnqueuePrisonContext(game, player);
                            return new ActionContext { ChosenCard = card, BuildMode = BuildMode.AddMaterial, TargetStructure = structure };
                        }));
                }
            }
        }

        // Scriptorium uses a Marble card from the hand to complete any incomplete structure whose
        // site is not Marble, whatever materials it still lacks. Unlike the rows above, this needs
        // no completes check.
        if (game.Powers.AllowScriptoriumCompletion(player))
        {
            // Marble-site structures are skipped, and only Marble hand cards qualify. Each pair of
            // structure and card is its own row.
            foreach (var structure in player.GetIncompleteStructures().Where(s => s.SiteMaterial != Material.Marble))
            {
                foreach (var card in player.Hand.Where(c => !c.IsJack && c.Name!.Value.GetMaterial() == Material.Marble))
                {
                    // Not gated on completes, because this option always completes the structure.
                    bool giveBonus = game.Powers.HasThinkerCompletionBonus(structure.Name) || game.Powers.GetCompletionBonusRole(structure.Name) != null;
                    bool isPrison = structure.Name == CardName.Prison;
                    options.Add(($"{PowerTag(CardName.Scriptorium)} Complete {StructLabel(structure)} with {CardLabel(card)}",
                        () =>
                        {
                            if (giveBonus) EnqueueCompletionBonuses(game, player, structure);
                            if (isPrison) EnqueuePrisonContext(game, player);
                            return new ActionContext { ChosenCard = card, BuildMode = BuildMode.AddMaterial, TargetStructure = structure, UseScriptoriumCompletion = true };
                        }));
                }
            }
        }

        // Fountain needs the power and a non-empty deck. The draw itself is carried by the flag on
        // the context.
        if (game.Powers.CanDrawCraftsmanFromDeck(player))
        {
            if (game.Deck.Count > 0)
            {
                // Building the Fountain menu is itself deferred, so the top card is revealed only
                // if this row is picked.
                options.Add((PowerTag(CardName.Fountain) + " Draw and inspect the top card of the deck", () => BuildFountainContext(game, player, remaining)));
            }
            else
            {
                NotePowerUnavailable(CardName.Fountain, "deck empty - no draw this action.");
            }
        }

        options.Add(("Skip this action", () => new ActionContext()));

        if (allowSkipRemaining)
            options.Add(("Skip all remaining bonus actions", () => new ActionContext { SkipAllRemaining = true }));

        return _channel.ChooseOne(
            ActionPrompt(game, player, Role.Craftsman, actionBudget),
            options)();
    }

    /// <summary>
    /// Looks at the top of the deck, the last element, without removing it. Every option carries
    /// DrawCraftsmanCardFromDeck so that the draw itself happens later. The caller ensures the deck
    /// is not empty.
    /// </summary>
    private ActionContext BuildFountainContext(GameState game, PlayerState player, int remaining)
    {
        // Index ^1 is the last element. The Deck.Count check made before this row was offered
        // keeps this from throwing.
        var drawn = game.Deck[^1];
        CardName cardName = drawn.Name!.Value;
        Material mat = cardName.GetMaterial();

        // The reveal is a notice and is shown before the menu of what to do with the card.
        _channel.Notice($"{PowerTag(CardName.Fountain)} Top card revealed: {CardLabel(cardName)} [{MatLabel(mat)} / {RoleLabel(cardName.GetRole())}]");

        var options = new List<(string, Func<ActionContext>)>();

        // All rows below use the drawn card and set DrawCraftsmanCardFromDeck, mirroring the
        // hand-based rows in GetCraftsmanContext.
        if (!player.HasFoundationOrStructure(cardName))
        {
            // Both power checks are made once for the drawn card and reused for the in-town and
            // out-of-town rows.
            bool anySite = game.Powers.AllowAnySiteMaterial(player, cardName);
            bool towerSingle = game.Powers.AllowSingleActionOutOfTown(player);

            if (anySite)
            {
                foreach (var siteMaterial in Enum.GetValues<Material>().Where(m => game.Sites.IsInTownAvailable(m)))
                {
                    options.Add(($"{PowerTag(CardName.Statue)} Lay Foundation: {CardLabel(cardName)} on {MatLabel(siteMaterial)} site",
                        () => new ActionContext
                        {
                            DrawCraftsmanCardFromDeck = true,
                            ChosenCard = drawn,
                            BuildMode = BuildMode.LayFoundation,
                            OverrideSiteMaterial = siteMaterial
                        }));
                }
            }
            else if (game.Sites.IsInTownAvailable(mat))
            {
                options.Add(($"Lay Foundation: {CardLabel(cardName)} (in-town {MatLabel(mat)} site)",
                    () => new ActionContext { DrawCraftsmanCardFromDeck = true, ChosenCard = drawn, BuildMode = BuildMode.LayFoundation }));
            }

            // Out-of-Town via Fountain
            if (anySite)
            {
                // Out-of-town rows follow the same Tower and two-action rule as the hand version,
                // using the remaining count passed in from the Craftsman menu.
                foreach (var siteMaterial in Enum.GetValues<Material>().Where(m => game.Sites.IsOutOfTownAvailable(m)))
                {
                    if (towerSingle)
                    {
                        options.Add(($"{PowerTag(CardName.Statue)} {PowerTag(CardName.Tower)} Lay Out-of-Town Foundation: {CardLabel(cardName)} on {MatLabel(siteMaterial)} site (single action)",
                            () => new ActionContext
                            {
                                DrawCraftsmanCardFromDeck = true,
                                ChosenCard = drawn,
                                BuildMode = BuildMode.LayFoundation,
                                IsOutOfTownSite = true,
                                UseOutOfTownSingleAction = true,
                                OverrideSiteMaterial = siteMaterial
                            }));
                    }
                    else if (remaining >= 2)
                    {
                        options.Add(($"{PowerTag(CardName.Statue)} Lay Out-of-Town Foundation: {CardLabel(cardName)} on {MatLabel(siteMaterial)} site (uses 2 actions)",
                            () => new ActionContext
                            {
                                DrawCraftsmanCardFromDeck = true,
                                ChosenCard = drawn,
                                BuildMode = BuildMode.LayFoundation,
                                IsOutOfTownSite = true,
                                OverrideSiteMaterial = siteMaterial
                            }));
                    }
                }
            }
            else if (game.Sites.IsOutOfTownAvailable(mat))
            {
                if (towerSingle)
                {
                    options.Add(($"{PowerTag(CardName.Tower)} Lay Out-of-Town Foundation: {CardLabel(cardName)} (single action)",
                        () => new ActionContext { DrawCraftsmanCardFromDeck = true, ChosenCard = drawn, BuildMode = BuildMode.LayFoundation, IsOutOfTownSite = true, UseOutOfTownSingleAction = true }));
                }
                else if (remaining >= 2)
                {
                    options.Add(($"Lay Out-of-Town Foundation: {CardLabel(cardName)} (uses 2 actions)",
                        () => new ActionContext { DrawCraftsmanCardFromDeck = true, ChosenCard = drawn, BuildMode = BuildMode.LayFoundation, IsOutOfTownSite = true }));
                }
            }
        }

        // Material rows are checked against every incomplete structure. Scriptorium is not offered
        // for the drawn card.
        foreach (var structure in player.GetIncompleteStructures())
        {
            if (mat == structure.SiteMaterial || game.Powers.CanUseMaterial(player, drawn, structure))
            {
                bool completes = structure.Materials.Count + 1 >= structure.SiteValue;
                var completionSuffix = completes ? _fmt.Bold(" - completes it!") : $" ({structure.Materials.Count}/{structure.SiteValue} -> {structure.Materials.Count + 1}/{structure.SiteValue})";
                // hasBonus does the job of giveBonus in the hand version: follow-ups are queued
                // only if this row is picked.
                bool hasBonus = completes && (game.Powers.HasThinkerCompletionBonus(structure.Name) || game.Powers.GetCompletionBonusRole(structure.Name) != null);
                bool isPrison = completes && structure.Name == CardName.Prison;
                var overridePrefix = PowerOverridePrefix(game, player, drawn, structure);
                options.Add(($"{overridePrefix}Add {MatLabel(mat)} to {StructLabel(structure)}: {CardLabel(cardName)}{completionSuffix}",
                    () =>
                    {
                        if (hasBonus) EnqueueCompletionBonuses(game, player, structure);
                        if (isPrison) EnqueuePrisonContext(game, player);
                        return new ActionContext { DrawCraftsmanCardFromDeck = true, ChosenCard = drawn, BuildMode = BuildMode.AddMaterial, TargetStructure = structure };
                    }));
            }
        }

        // Keeping the card still marks it as drawn, so it goes to the hand instead of going back
        // to the deck.
        options.Add(("Keep " + CardLabel(cardName) + " in hand (skip the build)", () => new ActionContext { DrawCraftsmanCardFromDeck = true, ChosenCard = drawn }));

        // Keep in hand is always present, so the menu is never empty, even when the card fits
        // nowhere.
        return _channel.ChooseOne(
            $"{PowerTag(CardName.Fountain)} You drew {CardLabel(cardName)}. Choose what to do with it:",
            options)();
    }

    /// <summary>
    /// Architect lays foundations from the hand like Craftsman does, but adds materials from the
    /// stockpile, and from the pool with Archway. Villa can force completion. There is no skip-all
    /// row, and a Stairway follow-up is queued after every pick.
    /// </summary>
    private ActionContext GetArchitectContext(GameState game, PlayerState player, int? actionBudget = null)
    {
        // remaining decides whether a two-action out-of-town foundation can be offered.
        int remaining = EffectiveRemaining(game, player, actionBudget);
        var options = new List<(string, Func<ActionContext>)>();

        // In-town foundation rows follow the same rules as in GetCraftsmanContext, including the
        // Statue case.
        foreach (var card in player.Hand.Where(c => !c.IsJack))
        {
            CardName cardName = card.Name!.Value;
            Material mat = cardName.GetMaterial();
            if (!player.HasFoundationOrStructure(cardName))
            {
                if (game.Powers.AllowAnySiteMaterial(player, cardName))
                {
                    foreach (var siteMaterial in Enum.GetValues<Material>().Where(m => game.Sites.IsInTownAvailable(m)))
                    {
                        options.Add(($"{PowerTag(CardName.Statue)} Lay Foundation: {CardLabel(card)} on {MatLabel(siteMaterial)} site",
                            () => new ActionContext { ChosenCard = card, BuildMode = BuildMode.LayFoundation, OverrideSiteMaterial = siteMaterial }));
                    }
                }
                else if (game.Sites.IsInTownAvailable(mat))
                {
                    options.Add(($"Lay Foundation: {CardLabel(card)} (in-town {MatLabel(mat)} site)",
                        () => new ActionContext { ChosenCard = card, BuildMode = BuildMode.LayFoundation }));
                }
            }
        }

        bool towerSingleAction = game.Powers.AllowSingleActionOutOfTown(player);
        // Out-of-town rows follow the Craftsman rules: a single action with Tower, otherwise
        // offered only when 2 or more actions remain.
        foreach (var card in player.Hand.Where(c => !c.IsJack))
        {
            CardName cardName = card.Name!.Value;
            Material mat = cardName.GetMaterial();
            if (!player.HasFoundationOrStructure(cardName))
            {
                if (game.Powers.AllowAnySiteMaterial(player, cardName))
                {
                    foreach (var siteMaterial in Enum.GetValues<Material>().Where(m => game.Sites.IsOutOfTownAvailable(m)))
                    {
                        if (towerSingleAction)
                        {
                            options.Add(($"{PowerTag(CardName.Statue)} {PowerTag(CardName.Tower)} Lay Out-of-Town Foundation: {CardLabel(card)} on {MatLabel(siteMaterial)} site (single action)",
                                () => new ActionContext
                                {
                                    ChosenCard = card,
                                    BuildMode = BuildMode.LayFoundation,
                                    IsOutOfTownSite = true,
                                    UseOutOfTownSingleAction = true,
                                    OverrideSiteMaterial = siteMaterial
                                }));
                        }
                        else if (remaining >= 2)
                        {
                            options.Add(($"{PowerTag(CardName.Statue)} Lay Out-of-Town Foundation: {CardLabel(card)} on {MatLabel(siteMaterial)} site (uses 2 actions)",
                                () => new ActionContext
                                {
                                    ChosenCard = card,
                                    BuildMode = BuildMode.LayFoundation,
                                    IsOutOfTownSite = true,
                                    OverrideSiteMaterial = siteMaterial
                                }));
                        }
                    }
                }
                else if (game.Sites.IsOutOfTownAvailable(mat))
                {
                    if (towerSingleAction)
                    {
                        options.Add(($"{PowerTag(CardName.Tower)} Lay Out-of-Town Foundation: {CardLabel(card)} (single action)",
                            () => new ActionContext { ChosenCard = card, BuildMode = BuildMode.LayFoundation, IsOutOfTownSite = true, UseOutOfTownSingleAction = true }));
                    }
                    else if (remaining >= 2)
                    {
                        options.Add(($"Lay Out-of-Town Foundation: {CardLabel(card)} (uses 2 actions)",
                            () => new ActionContext { ChosenCard = card, BuildMode = BuildMode.LayFoundation, IsOutOfTownSite = true }));
                    }
                }
            }
        }

        // Pool fill (Archway) - check once before structure loop
        bool canUsePool = game.Powers.CanUsePoolForArchitectMaterial(player);
        // Set once any pool row is added for any structure. It decides the Archway notice after
        // all loops.
        bool poolOptionAdded = false;
        // Read once, so the notice check below uses the same list as the loops.
        var incompleteStructures = player.GetIncompleteStructures();

        foreach (var structure in incompleteStructures)
        {
            // Every stockpile card is checked against every structure, so one stockpile card can
            // fit several structures and gets a row for each.
            foreach (var card in player.Stockpile)
            {
                CardName cardName = card.Name!.Value;
                var mat = cardName.GetMaterial();
                if (mat == structure.SiteMaterial || game.Powers.CanUseMaterial(player, card, structure))
                {
                    // With Villa, a single Architect material can complete the structure
                    // regardless of how many materials it already has.
                    bool villaForces = game.Powers.ForcesCompletionOnArchitectMaterial(player, structure);
                    // A forced Villa completion counts as completing, so the bonus and Prison
                    // flags follow it too. Otherwise 2 of 3 plus this card gives 3 of 3 and
                    // completes.
                    bool completes = villaForces || structure.Materials.Count + 1 >= structure.SiteValue;
                    // The Villa note takes label priority over the plain completion note.
                    var completionSuffix = villaForces
                        ? " " + PowerTag(CardName.Villa) + _fmt.Bold(" completes it now!")
                        : completes
                            ? _fmt.Bold(" - completes it!")
                            : $" ({structure.Materials.Count}/{structure.SiteValue} -> {structure.Materials.Count + 1}/{structure.SiteValue})";
                    bool giveBonus = completes && (game.Powers.HasThinkerCompletionBonus(structure.Name) || game.Powers.GetCompletionBonusRole(structure.Name) != null);
                    bool isPrison = completes && structure.Name == CardName.Prison;
                    var overridePrefix = PowerOverridePrefix(game, player, card, structure);
                    options.Add(($"{overridePrefix}Add {MatLabel(mat)} to {StructLabel(structure)}: {CardLabel(card)} (stockpile){completionSuffix}",
                        () =>
                        {
                            if (giveBonus) EnqueueCompletionBonuses(game, player, structure);
                            if (isPrison) EnqueuePrisonContext(game, player);
                            return new ActionContext { ChosenCard = card, BuildMode = BuildMode.AddMaterial, TargetStructure = structure };
                        }));
                }
            }

            if (canUsePool)
            {
                // Pool cards are grouped by material for each structure. The first card of a group
                // is both the one tested with CanUseMaterial and the one taken if the row is
                // picked.
                var poolItems = game.Pool.Where(c => !c.IsJack);
                foreach (var group in poolItems.GroupBy(c => c.Name!.Value.GetMaterial()))
                {
                    var groupMat = group.Key;
                    if (groupMat == structure.SiteMaterial || game.Powers.CanUseMaterial(player, group.First(), structure))
                    {
                        bool villaForces = game.Powers.ForcesCompletionOnArchitectMaterial(player, structure);
                        bool completes = villaForces || structure.Materials.Count + 1 >= structure.SiteValue;
                        var completionSuffix = villaForces
                            ? " " + PowerTag(CardName.Villa) + _fmt.Bold(" completes it now!")
                            : completes
                                ? _fmt.Bold(" - completes it!")
                                : "";
                        // The count note shows how many pool cards share the material. Unlike the
                        // stockpile rows, there is no progress note when the card would not
                        // complete the structure.
                        int n = group.Count();
                        var countNote = n > 1 ? $" ({_fmt.Times}{n})" : "";
                        bool giveBonus = completes && (game.Powers.HasThinkerCompletionBonus(structure.Name) || game.Powers.GetCompletionBonusRole(structure.Name) != null);
                        bool isPrison = completes && structure.Name == CardName.Prison;
                        var overridePrefix = PowerOverridePrefix(game, player, group.First(), structure);
                        poolOptionAdded = true;
                        options.Add(($"{PowerTag(CardName.Archway)} {overridePrefix}Add {MatLabel(groupMat)} to {StructLabel(structure)} (pool){countNote}{completionSuffix}",
                            () =>
                            {
                                if (giveBonus) EnqueueCompletionBonuses(game, player, structure);
                                if (isPrison) EnqueuePrisonContext(game, player);
                                return new ActionContext
                                {
                                    ChosenCard = group.First(),
                                    BuildMode = BuildMode.AddMaterial,
                                    TargetStructure = structure,
                                    UsePoolForArchitectMaterial = true
                                };
                            }));
                    }
                }
            }
        }

        // Scriptorium: complete any non-Marble Incomplete Structure with a Marble from the STOCKPILE.
        if (game.Powers.AllowScriptoriumCompletion(player))
        {
            // Mirrors the Craftsman Scriptorium rows but takes the Marble from the stockpile, with
            // each pair still its own row.
            foreach (var structure in player.GetIncompleteStructures().Where(s => s.SiteMaterial != Material.Marble))
            {
                foreach (var card in player.Stockpile.Where(c => !c.IsJack && c.Name!.Value.GetMaterial() == Material.Marble))
                {
                    bool giveBonus = game.Powers.HasThinkerCompletionBonus(structure.Name) || game.Powers.GetCompletionBonusRole(structure.Name) != null;
                    bool isPrison = structure.Name == CardName.Prison;
                    options.Add(($"{PowerTag(CardName.Scriptorium)} Complete {StructLabel(structure)} with {CardLabel(card)} (stockpile)",
                        () =>
                        {
                            if (giveBonus) EnqueueCompletionBonuses(game, player, structure);
                            if (isPrison) EnqueuePrisonContext(game, player);
                            return new ActionContext { ChosenCard = card, BuildMode = BuildMode.AddMaterial, TargetStructure = structure, UseScriptoriumCompletion = true };
                        }));
                }
            }
        }

        // This note appears only when Archway was available and there were structures to use it
        // on.
        if (canUsePool && !poolOptionAdded && incompleteStructures.Count > 0)
        {
            NotePowerUnavailable(CardName.Archway, "no matching pool material - nothing to add this action.");
        }

        options.Add(("Skip this action", () => new ActionContext()));

        var ctx = _channel.ChooseOne(
            ActionPrompt(game, player, Role.Architect, actionBudget),
            options)();

        // A Stairway context is queued after every Architect action, including a skipped one, and
        // the prompt is deferred until the queue is processed.
        if (player.HasCompletedStructure(CardName.Stairway))
            game.StairwayContexts.Enqueue(() => BuildStairwayContext(game, player));

        return ctx;
    }

    /// <summary>
    /// Lets the player reveal up to remaining non-Jack cards as demands. It then gathers what each
    /// undefended neighbour surrenders from hand and, with the stockpile power, from stockpile.
    /// Colosseum and Domus Aurea prompts follow and are queued separately, and the returned context
    /// carries only the demands and surrenders.
    /// </summary>
    private ActionContext GetLegionaryContext(GameState game, PlayerState player, int? actionBudget = null)
    {
        // A player whose Legionary demand is already resolved this turn gets an empty context and
        // is not prompted again.
        if (game.LegionaryResolvedPlayerIndices.Contains(player.PlayerIndex))
            return new ActionContext();

        var nonJackCards = player.Hand.Where(c => !c.IsJack).ToList();
        int remaining = EffectiveRemaining(game, player, actionBudget);
        // With 3 actions remaining and 2 non-Jack cards, at most 2 demands are possible. With no
        // non-Jack cards the result is 0 and an empty context.
        int maxCards = Math.Min(remaining, nonJackCards.Count);

        if (maxCards == 0)
            return new ActionContext();

        List<Card> demandCards;
        // With one possible demand, the card picker doubles as the confirmation, since it has its
        // own skip entry.
        if (maxCards == 1)
        {
            var optCard = _channel.ChooseOptional(
                ActionPrompt(game, player, Role.Legionary, actionBudget) + "\nChoose a card to reveal as a demand:",
                nonJackCards.Select(c => ($"Reveal {CardLabel(c)} [{MatLabel(c.Name!.Value.GetMaterial())}]", c)).ToList(),
                "Skip this action");
            if (optCard == null) return new ActionContext();
            demandCards = [optCard];
        }
        else
        {
            // With several possible demands a yes-or-no question comes first, then between 1 and
            // maxCards cards are chosen.
            if (!_channel.Confirm($"You have {remaining} Legionary actions. Reveal cards to make demands?"))
                return new ActionContext();
            demandCards = _channel.ChooseMultiple(
                $"Choose 1 to {maxCards} card(s) to reveal as demands:",
                nonJackCards.Select(c => (CardLabel(c) + " [" + MatLabel(c.Name!.Value.GetMaterial()) + "]", c)).ToList(),
                1, maxCards);
            var chosen = string.Join(", ", demandCards.Select(c => MatLabel(c.Name!.Value.GetMaterial())));
            // The selection is echoed, and the player presses enter before any victim is prompted.
            _channel.PressEnter("Selected: " + chosen);
        }

        // Duplicates are kept, so two revealed cards of one material demand two cards of that
        // material.
        var demandedMaterials = demandCards.Select(c => c.Name!.Value.GetMaterial()).ToList();
        var neighborSurrenders = new Dictionary<int, List<Card>>();
        var stockpileSurrenders = new Dictionary<int, List<Card>>();
        bool canStockpile = game.Powers.CanDemandFromStockpile(player);

        // Revealing two cards of one material and one of another gives counts of 2 and 1.
        var demandCounts = demandedMaterials
            .GroupBy(m => m)
            .ToDictionary(g => g.Key, g => g.Count());

        // Each neighbour from GetNeighborIndices is handled in turn. A defended neighbour is
        // skipped entirely and adds no entry to either surrender map.
        foreach (var neighborIndex in GetNeighborIndices(game, player))
        {
            var victim = game.Players[neighborIndex];
            if (game.Powers.CanDefendLegionary(victim, player)) continue;

            // The pass-to prompt appears only when the victim holds more matching cards than
            // demanded for some material. When holding equal or fewer, every match is handed over
            // with no choice to make.
            bool handHasMatch = demandCounts.Any(kvp =>
                victim.Hand.Count(c => !c.IsJack && c.Name!.Value.GetMaterial() == kvp.Key) > kvp.Value);
            // The same test is run on the stockpile, but only when this player may demand from it.
            bool stockpileHasMatch = canStockpile && demandCounts.Any(kvp =>
                victim.Stockpile.Count(c => !c.IsJack && c.Name!.Value.GetMaterial() == kvp.Key) > kvp.Value);
            // One flag covers the whole victim. If any material in either zone leaves a choice,
            // every zone and material where more cards are held than demanded gets a prompt.
            bool interactive = handHasMatch || stockpileHasMatch;

            if (interactive)
            {
                // Lists only the demanded materials the victim holds in hand or, with the power,
                // in stockpile, with a count when more than one card is demanded.
                var demandedMats = string.Join(", ", demandCounts
                    .Where(kvp => victim.Hand.Any(c => !c.IsJack && c.Name!.Value.GetMaterial() == kvp.Key) ||
                                  (canStockpile && victim.Stockpile.Any(c => !c.IsJack && c.Name!.Value.GetMaterial() == kvp.Key)))
                    .Select(kvp => kvp.Value == 1 ? MatLabel(kvp.Key) : $"{MatLabel(kvp.Key)} {_fmt.Times} {kvp.Value}"));
                _channel.PressEnter($"Pass to {victim.Name} - Legionary demands {demandedMats}.");
            }

            // Hand and stockpile are collected separately with the same counts. With the stockpile
            // power, a demand for one card of a material can take one from each zone.
            var handSurrenders = CollectZoneSurrenders(victim, victim.Hand, demandCounts, "hand", interactive);
            var stockSurrenders = canStockpile ? CollectZoneSurrenders(victim, victim.Stockpile, demandCounts, "stockpile", interactive) : new List<Card>();

            // Only neighbours who surrender something get an entry in the map.
            if (handSurrenders.Count > 0) neighborSurrenders[neighborIndex] = handSurrenders;
            if (stockSurrenders.Count > 0) stockpileSurrenders[neighborIndex] = stockSurrenders;
        }

        // Checked directly on the player's completed structures rather than through game.Powers.
        if (player.Structures.Any(s => s.IsComplete && s.Name == CardName.Colosseum))
        {
            var seizures = new Dictionary<int, Card?>();
            // Each seized client uses up one vault opening. Seizing stops once the vault is full,
            // even if some neighbours have not been asked.
            int vaultOpenings = game.Powers.GetMaxVault(player) - player.Vault.Count;
            foreach (var neighborIndex in GetNeighborIndices(game, player))
            {
                if (vaultOpenings <= 0) break;
                var victim = game.Players[neighborIndex];
                if (game.Powers.CanDefendLegionary(victim, player)) continue;
                // Clients match by the material of the client card, not by its role.
                var stealableClients = victim.Clientele.Where(c => !c.IsJack && demandedMaterials.Contains(c.Name!.Value.GetMaterial())).ToList();
                if (!stealableClients.Any()) continue;

                var seized = _channel.ChooseOptional(
                    $"[Colosseum] Seize a matching client from {victim.Name}?",
                    stealableClients.Select(c => ($"Seize {CardLabel(c)} [{RoleLabel(c.Name!.Value.GetRole())}] from {victim.Name}", c)).ToList(),
                    "Skip / Pass");
                // A declined seizure is stored as null, and only a real seizure uses up a vault
                // opening.
                seizures[neighborIndex] = seized;
                if (seized != null) vaultOpenings--;
            }
            // Queued even when nothing was seized, so the consumer receives one context per
            // Colosseum use.
            game.ColosseumContexts.Enqueue(new ActionContext { ColosseumClienteleSeized = seizures });
        }

        if (player.Structures.Any(s => s.IsComplete && s.Name == CardName.DomusAurea))
        {
            var teardowns = new Dictionary<int, Structure?>();
            foreach (var neighborIndex in GetNeighborIndices(game, player))
            {
                var victim = game.Players[neighborIndex];
                if (game.Powers.CanDefendLegionary(victim, player)) continue;
                // Only foundations with no materials yet, on a demanded site material, are
                // candidates. Unlike Colosseum, there is no cap on how many neighbours lose one.
                var emptyFoundations = victim.Structures.Where(s => !s.IsComplete && s.Materials.Count == 0 && demandedMaterials.Contains(s.SiteMaterial)).ToList();
                if (!emptyFoundations.Any()) continue;

                var chosen = _channel.ChooseOptional(
                    PowerTag(CardName.DomusAurea) + " Tear down a matching empty foundation of " + victim.Name + "?",
                    emptyFoundations.Select(s => ($"Tear down {StructLabel(s)} ({MatLabel(s.SiteMaterial)} foundation of {victim.Name})", s)).ToList(),
                    "Skip / Pass");
                teardowns[neighborIndex] = chosen;
            }
            // Also queued whenever the power applies, and a null value records that a neighbour
            // declined.
            game.DomusAureaContexts.Enqueue(new ActionContext { DomusAureaTeardowns = teardowns });
        }

        // Colosseum and Domus Aurea results travel on their own queues, not in this context.
        return new ActionContext { DemandCards = demandCards, NeighborSurrenders = neighborSurrenders, StockpileSurrenders = stockpileSurrenders };
    }

    /// <summary>
    /// Each material is limited to the smaller of what was demanded and what the zone holds. The
    /// victim is prompted only when the step is interactive and there is a real choice, meaning
    /// fewer cards must be surrendered than are available.
    /// </summary>
    private List<Card> CollectZoneSurrenders(PlayerState victim, List<Card> zone, Dictionary<Material, int> materialDemands, string zoneName, bool interactive)
    {
        // Cards chosen for all materials are collected in one list, in the dictionary's iteration
        // order.
        var result = new List<Card>();
        foreach (var (material, demandCount) in materialDemands)
        {
            var available = zone.Where(c => !c.IsJack && c.Name!.Value.GetMaterial() == material).ToList();
            // Demanding 2 with 3 available gives 2 to surrender out of 3, which is a real choice.
            // Demanding 2 with 1 available gives 1, which is taken automatically.
            int maxSurrender = Math.Min(demandCount, available.Count);
            if (maxSurrender == 0) continue;

            List<Card> chosen;
            // When there is no choice, the first matching cards in zone order are taken.
            if (!interactive || maxSurrender == available.Count)
                chosen = available.Take(maxSurrender).ToList();
            else if (maxSurrender == 1)
                chosen = [_channel.ChooseOne($"{victim.Name}, choose which {MatLabel(material)} card to surrender from {zoneName}:",
                    available.Select(c => (CardLabel(c) + " [" + MatLabel(material) + "]", c)).ToList())];
            else
                chosen = _channel.ChooseMultiple($"{victim.Name}, choose {maxSurrender} {MatLabel(material)} cards to surrender from {zoneName}:",
                    available.Select(c => (CardLabel(c) + " [" + MatLabel(material) + "]", c)).ToList(), maxSurrender);
            result.AddRange(chosen);
        }
        return result;
    }

    /// <summary>
    /// Asks about the two pre-think discard powers and returns both answers in one context. It does
    /// not move any cards itself.
    /// </summary>
    public ActionContext GetThinkerDiscardContext(GameState game, PlayerState player)
    {
        _channel.SetCurrentGame(game);
        // Stays null when Latrine is unavailable, is declined, or has no non-Jack card to offer.
        Card? latrineDiscard = null;
        bool vomitoriumDiscard = false;

        // Vomitorium is offered only when the hand is not empty. Choosing it means Latrine is not
        // offered.
        if (game.Powers.CanUseVomitoriumPreDiscard(player) && player.Hand.Count > 0)
        {
            vomitoriumDiscard = _channel.Confirm(PowerTag(CardName.Vomitorium) + " Discard your entire hand before thinking?");
        }

        if (!vomitoriumDiscard && game.Powers.CanUseLatrinePreDiscard(player))
        {
            // Only non-Jack cards can go to the pool through Latrine.
            var latrineOptions = player.Hand.Where(c => !c.IsJack)
                .Select(c => (CardLabel(c) + " [" + RoleLabel(c.Name!.Value.GetRole()) + "]", c)).ToList();
            if (latrineOptions.Count > 0)
            {
                latrineDiscard = _channel.ChooseOptional(
                    PowerTag(CardName.Latrine) + " Discard a card to the Pool before thinking?",
                    latrineOptions,
                    "Skip / Pass");
            }
        }

        return new ActionContext { LatrineDiscardCard = latrineDiscard, VomitoriumShouldDiscard = vomitoriumDiscard };
    }

    /// <summary>
    /// Asks once for each Jack in availableJacks whether the player claims it through Senate,
    /// naming the player whose camp it came from.
    /// </summary>
    public IReadOnlyList<Card> PrepareCleanupContexts(GameState game, PlayerState player, IReadOnlyList<Card> availableJacks)
    {
        _channel.SetCurrentGame(game);
        var claimedJacks = new List<Card>();
        foreach (var jack in availableJacks)
        {
            // Each Jack must belong to some player's camp cards, or First will throw.
            var owner = game.Players.First(p => p.CampCards.Contains(jack));
            if (_channel.Confirm($"{PowerTag(CardName.Senate)} Claim a {_fmt.Jack("Jack")} played by {owner.Name}?"))
                claimedJacks.Add(jack);
        }
        // Queued even when no Jacks are claimed.
        game.SenateContexts.Enqueue(new ActionContext { SenateClaimedJacks = claimedJacks });
        return claimedJacks;
    }

    /// <summary>
    /// Each non-Jack camp card gets a yes or a no. Yes cards are returned for the stockpile, and
    /// the rest are left out, which the prompt describes as going to the pool. Jacks are never
    /// asked about.
    /// </summary>
    public List<Card> GetSewerStockpileContext(GameState game, PlayerState player)
    {
        _channel.SetCurrentGame(game);
        var result = new List<Card>();
        foreach (var card in player.CampCards.Where(c => !c.IsJack))
        {
            if (_channel.Confirm(PowerTag(CardName.Sewer) + " Move " + CardLabel(card) + " to your Stockpile? (No sends it to the Pool)"))
                result.Add(card);
        }
        return result;
    }

    /// <summary>
    /// Only returns the answer. Drawing the Jack is left to the caller, and in this class the
    /// completion bonus path is what queues the result.
    /// </summary>
    public bool GetTribunalDrawDecision(GameState game, PlayerState player)
    {
        // With no Jacks in the pile, the answer is no without prompting the player.
        if (game.JackPile.Count == 0) return false;
        return _channel.Confirm($"{PowerTag(CardName.Tribunal)} Draw an additional {_fmt.Jack("Jack")} ({game.JackPile.Count} available)?");
    }

    /// <summary>
    /// Thin wrappers that keep the labels in this class short. All text comes from the formatter.
    /// </summary>
    private string CardLabel(CardName n) => _fmt.Card(n);
    private string CardLabel(Card c) => _fmt.Card(c);
    private string MatLabel(Material m) => _fmt.Material(m);
    private string RoleLabel(Role r) => _fmt.Role(r);
    private string StructLabel(Structure s) => _fmt.Structure(s);
    private string PowerName(CardName building) => _fmt.PowerName(building);
    private string PowerTag(CardName building) => _fmt.PowerTag(building);

    /// <summary>
    /// A card whose material differs from the site and is enabled by two buildings gets both tags,
    /// each followed by a space, placed before Add in the label.
    /// </summary>
    private string PowerOverridePrefix(GameState game, PlayerState player, Card card, Structure structure)
    {
        // No power tags are shown when the material already matches the site.
        if (card.Name!.Value.GetMaterial() == structure.SiteMaterial) return "";
        return string.Concat(game.Powers.GetMaterialEnablingBuildings(player, card, structure).Select(b => PowerTag(b) + " "));
    }

    /// <summary>
    /// Each note is prefixed with the power's tag.
    /// </summary>
    private void NotePowerUnavailable(CardName building, string reason) => _channel.Notice(PowerTag(building) + " " + reason);

    /// <summary>
    /// Offers every Role value in enum order, whatever the hand holds.
    /// </summary>
    private Role PickRole(string prompt) =>
        _channel.ChooseOne(prompt, Enum.GetValues<Role>().Select(r => (RoleLabel(r), r)).ToList());

    /// <summary>
    /// When more than count cards are present, the prompt asks the player for count of them.
    /// </summary>
    private List<Card> PickPetitionCards(List<Card> available, Role role, int count)
    {
        // When exactly the required number is present, all of them are used without prompting.
        if (available.Count == count) return available;
        return _channel.ChooseMultiple(
            $"Petition: choose {count} {RoleLabel(role)} cards to play:",
            available.Select(c => (CardLabel(c) + " [" + RoleLabel(role) + "]", c)).ToList(),
            count);
    }

    /// <summary>
    /// The Republic version, or a power that lowers the count, needs 2 matching cards for a
    /// Petition. Otherwise 3 are needed.
    /// </summary>
    private static int PetitionCount(GameState game, PlayerState player) =>
        game.Version == GameVersion.Republic || game.Powers.AllowsReducedPetitionCount(player) ? 2 : 3;

    /// <summary>
    /// Groups non-Jack cards by role and keeps groups of at least required. filterRole, when given,
    /// limits the result to that one role. Each group's list holds every card of its role, which
    /// can be more than required.
    /// </summary>
    private static List<(Role Role, List<Card> Cards)> PetitionGroups(List<Card> hand, int required, Role? filterRole = null) =>
        hand.Where(c => !c.IsJack)
            .GroupBy(c => c.Name!.Value.GetRole())
            .Where(g => (filterRole == null || g.Key == filterRole.Value) && g.Count() >= required)
            .Select(g => (g.Key, g.ToList()))
            .ToList();

    /// <summary>
    /// A role is offered when at least one card of that role plus the Jacks reaches 2. A null entry
    /// stands for Jacks only, offered when there are 2 or more Jacks, and the role is then chosen
    /// later.
    /// </summary>
    private static IEnumerable<Role?> PalaceLeadableRoles(List<Card> hand)
    {
        int jacks = hand.Count(c => c.IsJack);
        var byRole = hand.Where(c => !c.IsJack).GroupBy(c => c.Name!.Value.GetRole())
            .ToDictionary(g => g.Key, g => g.Count());
        foreach (var role in Enum.GetValues<Role>())
        {
            var roleCount = byRole.TryGetValue(role, out var n) ? n : 0;
            // One card of a role plus one Jack qualifies that role. Two Jacks alone qualify no
            // role, since each role needs a real card, but they do add the null row.
            if (roleCount + jacks >= 2 && roleCount >= 1)
                yield return role;
        }
        if (jacks >= 2) yield return null;
    }

    /// <summary>
    /// At least 2 cards must be chosen, and every chosen card is a Jack or a card of the given
    /// role.
    /// </summary>
    private List<Card> PickPalaceCards(List<Card> hand, Role role, bool anyCard = false)
    {
        // Jacks are always eligible, and anyCard accepts every card.
        var cards = hand.Where(c => anyCard || c.IsJack || c.Name!.Value.GetRole() == role).ToList();
        var options = cards.Select(c => (CardLabel(c), c)).ToList();
        // At least 2 cards, and up to every eligible card, may be chosen.
        return _channel.ChooseMultiple($"Select cards to play as {RoleLabel(role)} (Jacks allowed):", options, 2, cards.Count);
    }

    /// <summary>
    /// With two players, the previous and next neighbour are the same index, so they are added only
    /// once.
    /// </summary>
    private static List<int> GetNeighborIndices(GameState game, PlayerState player)
    {
        // With this power every other player is a target, in game.Players order, not only the two
        // neighbours.
        if (game.Powers.CanDemandAllOpponents(player))
            return game.Players.Where(p => p != player).Select(p => p.PlayerIndex).ToList();
        int n = game.Players.Count;
        int idx = player.PlayerIndex;
        // Adding n before the modulo keeps the index non-negative at seat 0. For example, with n =
        // 4 and idx = 0, prev is 3.
        int prev = (idx - 1 + n) % n;
        // With 4 players and idx 3, next is 0.
        int next = (idx + 1) % n;
        var result = new List<int> { prev };
        if (next != prev) result.Add(next);
        return result;
    }

    /// <summary>
    /// Queues one delegate per point of influence on CompletionBonusContexts. These are Thinker
    /// actions when the structure has a Thinker bonus, and otherwise actions of its bonus role.
    /// Nothing runs now; each delegate prompts only when it is dequeued.
    /// </summary>
    private void EnqueueCompletionBonuses(GameState game, PlayerState player, Structure structure, int? influenceOverride = null)
    {
        // Influence here counts the structure's site value on top of the player's current
        // influence, because the structure is not yet finished when the bonus is queued. For
        // example, influence 2 and a site value of 3 queue 5 bonus actions. The Prison path passes
        // its own override instead.
        int influence = influenceOverride ?? (player.Influence + structure.SiteValue);

        if (game.Powers.HasThinkerCompletionBonus(structure.Name))
        {
            // This flag is captured by every closure queued in this loop, so choosing skip in one
            // queued action turns all later ones into empty contexts.
            bool skipRemaining = false;
            // An influence of zero or less queues nothing.
            for (int n = 0; n < influence; n++)
            {
                // Copied into a local so each closure keeps its own number, because a C# for-loop
                // variable is shared across iterations when captured.
                int actionNumber = n + 1;
                game.CompletionBonusContexts.Enqueue(() =>
                {
                    if (skipRemaining) return new ActionContext();

                    // Options are built when the entry is dequeued, so the Jack count shown is the
                    // count at that moment.
                    var bonusOptions = ThinkerAction.GetOptions(game)
                        .Select(opt => opt switch
                        {
                            ThinkerOption.TakeJack =>
                                ($"Take a {_fmt.Jack("Jack")} ({game.JackPile.Count} available)", (ThinkerOption?)opt),
                            ThinkerOption.DrawFromDeck =>
                                ("Draw cards", (ThinkerOption?)opt),
                            _ => throw new InvalidOperationException($"Unknown ThinkerOption: {opt}")
                        })
                        .ToList();

                    // With no Thinker options left, the action passes without a prompt.
                    if (bonusOptions.Count == 0) return new ActionContext();

                    // A null option value marks the skip row.
                    bonusOptions.Add(("Skip remaining bonus actions", null));
                    var chosen = _channel.ChooseOne(
                        $"[{StructLabel(structure)}] Completion bonus - Thinker action {actionNumber}/{influence}",
                        bonusOptions);

                    if (!chosen.HasValue)
                    {
                        skipRemaining = true;
                        return new ActionContext();
                    }

                    // The same discard context is queued once for Latrine and once again for
                    // Vomitorium when both are available. The consumer is expected to dequeue one
                    // entry per power it checks, so this order and count must stay in step with
                    // it.
                    if (game.Powers.CanUseLatrinePreDiscard(player) || game.Powers.CanUseVomitoriumPreDiscard(player))
                    {
                        // Asked only once even when both powers apply, and that one answer is
                        // queued for each power that applies.
                        var discardCtx = GetThinkerDiscardContext(game, player);
                        if (game.Powers.CanUseLatrinePreDiscard(player))
                            game.ThinkerDiscardContexts.Enqueue(discardCtx);
                        if (game.Powers.CanUseVomitoriumPreDiscard(player))
                            game.ThinkerDiscardContexts.Enqueue(discardCtx);
                    }
                    // The Tribunal answer is taken now and queued as a plain bool.
                    if (game.Powers.HasTribunalDraw(player))
                        game.TribunalDrawDecisions.Enqueue(GetTribunalDrawDecision(game, player));

                    // The hand is snapshotted when the choice is made. The callback later reports
                    // only the cards added since then, so it must run after the draw has resolved.
                    var handBeforeDraw = player.Hand.ToList();
                    return new ActionContext
                    {
                        ThinkerBonusOption = chosen.Value,
                        OnBonusThinkerResolved = () =>
                        {
                            // Except is set-based, so the report lists each new card once,
                            // compared by Card equality.
                            var newCards = player.Hand.Except(handBeforeDraw).ToList();
                            _channel.Notice(
                                newCards.Count > 0
                                    ? "    Drew: " + string.Join(", ", newCards.Select(CardLabel))
                                    : "    Drew: nothing");
                            _channel.RefreshView(game, player, TurnPhase.ActionPhase);
                        }
                    };
                });
            }
            // A structure with a Thinker bonus never also receives the role bonus below.
            return;
        }

        // Reached only when there is no Thinker bonus. Without a bonus role, nothing is queued.
        var bonusRole = game.Powers.GetCompletionBonusRole(structure.Name);
        if (bonusRole == null) return;

        // Shared by every closure from this loop, like skipRemaining above. Once it is set, the
        // remaining actions in this burst do nothing.
        bool skipBonusActions = false;
        for (int n = 0; n < influence; n++)
        {
            int actionNumber = n + 1;
            game.CompletionBonusContexts.Enqueue(() =>
            {
                // Set either by an unusable check or by the player's skip-all in an earlier entry
                // of this burst.
                if (skipBonusActions) return new ActionContext();
                // The header shows only before the first action of the burst, and it reflects the
                // state at that moment, not when the bonus was queued.
                if (actionNumber == 1)
                    WriteRoleBurstHeader(game, player, structure, bonusRole.Value, influence);

                // This is checked again on every action, because earlier actions in the burst can
                // fill the clientele or empty the pool. The skipped count includes the current
                // action: with 5 granted and action 3 unusable, 3 are skipped.
                var unusableReason = RoleBurstUnusableReason(game, player, bonusRole.Value);
                // Only Patron and Laborer can be unusable. Other roles always go on to their menu.
                if (unusableReason != null)
                {
                    skipBonusActions = true;
                    var skipped = influence - actionNumber + 1;
                    _channel.Notice($"[{StructLabel(structure)}] {unusableReason} - skipping the remaining {skipped} {RoleLabel(bonusRole.Value)} action{(skipped == 1 ? "" : "s")}.");
                    return new ActionContext();
                }

                // Each action is announced with its number, such as 2/5, before the role menu
                // appears.
                var bonusLabel = $"[{StructLabel(structure)}] Completion bonus - {RoleLabel(bonusRole.Value)} action {actionNumber}/{influence}:";
                _channel.Notice(bonusLabel);
                // Each bonus action gets a budget of exactly 1, and it may offer the player a way
                // to skip the rest of the burst.
                var ctx = GetRoleActionContext(game, player, bonusRole.Value, actionBudget: 1, allowSkipRemaining: true);
                // Skip all remaining is turned into an empty context, and the flag stops every
                // later entry of this burst.
                if (ctx.SkipAllRemaining)
                {
                    skipBonusActions = true;
                    return new ActionContext();
                }
                return ctx;
            });
        }
    }

    /// <summary>
    /// Adds capacity hints for Patron and Laborer, and ends with a plain full stop for other roles.
    /// </summary>
    private void WriteRoleBurstHeader(GameState game, PlayerState player, Structure structure, Role role, int granted)
    {
        var header = $"[{StructLabel(structure)}] grants {granted} {RoleLabel(role)} action{(granted == 1 ? "" : "s")}";
        switch (role)
        {
            case Role.Patron:
                // Clamped at zero, so a clientele already over its maximum reads as 0 free slots,
                // not a negative number.
                var freeSlots = Math.Max(0, game.Powers.GetMaxClientele(player) - player.Clientele.Count);
                header += $"; clientele has {freeSlots} free slot{(freeSlots == 1 ? "" : "s")}";
                // With 4 granted and 2 free slots, the header adds at most 2 hires. With 4 free
                // slots nothing is added.
                if (freeSlots < granted) header += $" - at most {freeSlots} hire{(freeSlots == 1 ? "" : "s")}";
                header += ".";
                break;
            case Role.Laborer:
                // Only non-Jack pool cards are counted.
                var poolCount = game.Pool.Count(c => !c.IsJack);
                header += $"; {poolCount} card{(poolCount == 1 ? "" : "s")} in the pool.";
                break;
            default:
                header += ".";
                break;
        }
        _channel.Notice(header);
    }

    /// <summary>
    /// Returns null whenever the role can still be used. Laborer is unusable only when the pool has
    /// no non-Jack cards and the player also cannot stockpile from hand.
    /// </summary>
    private static string? RoleBurstUnusableReason(GameState game, PlayerState player, Role role) => role switch
    {
        Role.Patron when player.Clientele.Count >= game.Powers.GetMaxClientele(player)
            => "clientele full",
        Role.Laborer when !game.Pool.Any(c => !c.IsJack)
                          && !(game.Powers.CanStockpileFromHand(player) && player.Hand.Any(c => !c.IsJack))
            => "nothing to take from the pool",
        _ => null,
    };

    /// <summary>
    /// The budget hint is hidden at 1 or less. Bonus and Bath actions pass a budget of 1, so they
    /// always show the short prompt.
    /// </summary>
    private string ActionPrompt(GameState game, PlayerState player, Role role, int? actionBudget = null)
    {
        int remaining = EffectiveRemaining(game, player, actionBudget);
        return remaining <= 1 ? $"{RoleLabel(role)} action. Choose:" : $"{RoleLabel(role)} action ({remaining} remaining). Choose:";
    }

    /// <summary>
    /// Uses the explicit budget when given; otherwise reads this player's remaining count from the
    /// current action queue, falling back to 1 when there is no queue. If the player has no queue
    /// entry, FirstOrDefault on the tuple gives a default entry, so the value comes from that
    /// default rather than from the fallback of 1.
    /// </summary>
    private static int EffectiveRemaining(GameState game, PlayerState player, int? actionBudget)
    {
        if (actionBudget.HasValue) return actionBudget.Value;
        return game.CurrentActionQueue?.FirstOrDefault(q => q.PlayerIndex == player.PlayerIndex).Count ?? 1;
    }

    /// <summary>
    /// The prompt runs immediately, while the option is being built, yet its result is queued for
    /// later. Buildings the player already has as a foundation or structure are excluded as
    /// targets.
    /// </summary>
    private void EnqueuePrisonContext(GameState game, PlayerState player)
    {
        // Targets are completed structures of other players whose building the current player does
        // not already hold.
        var targets = game.Players.Where(p => p != player)
            .SelectMany(p => p.Structures
                .Where(s => s.IsComplete && !player.HasFoundationOrStructure(s.Name))
                .Select(s => (p, s)))
            .ToList();

        if (!targets.Any())
        {
            // An empty context is still queued, so whatever dequeues Prison results stays
            // one-to-one with completions.
            game.PrisonCompletionContexts.Enqueue(new ActionContext());
            return;
        }

        // Each row pairs the owner with the structure, so the queued context can name both.
        var chosen = _channel.ChooseOne(
            PowerTag(CardName.Prison) + " Choose a completed building to steal:",
            targets.Select(t => (StructLabel(t.s) + " from " + t.p.Name, t)).ToList());

        var (victimPlayer, structure) = chosen;
        // The owner is recorded by PlayerIndex and the structure by the chosen Structure.
        game.PrisonCompletionContexts.Enqueue(new ActionContext { TargetPlayerIndex = victimPlayer.PlayerIndex, TargetStructure = structure });
        // A stolen building's bonus uses only the player's current influence, with no site value
        // added.
        EnqueueCompletionBonuses(game, player, structure, influenceOverride: player.Influence);
    }

    /// <summary>
    /// Runs when a queued Stairway entry is dequeued. It offers stockpile cards that match an
    /// opponent's shareable completed building, then asks which building gets the card.
    /// </summary>
    private ActionContext BuildStairwayContext(GameState game, PlayerState player)
    {
        // Collects the site materials of other players' completed buildings that can still be
        // shared. Being a set, it holds each material once.
        var opponentCompletedMaterials = game.Players.Where(p => p != player)
            .SelectMany(p => p.Structures.Where(s => s.IsComplete && IsShareableStairwayTarget(game, s)))
            .Select(s => s.SiteMaterial)
            .ToHashSet();

        // Only non-Jack stockpile cards whose material matches one of those sites can be offered.
        var matchable = player.Stockpile.Where(c => !c.IsJack && opponentCompletedMaterials.Contains(c.Name!.Value.GetMaterial())).ToList();
        if (!matchable.Any())
        {
            NotePowerUnavailable(CardName.Stairway, "no stockpile material matches an opponent's completed building - can't be used this action.");
            return new ActionContext();
        }

        var chosen = _channel.ChooseOptional(
            PowerTag(CardName.Stairway) + " Add a matching material to an opponent's completed building?",
            matchable.Select(c => (CardLabel(c) + " [" + MatLabel(c.Name!.Value.GetMaterial()) + "]", c)).ToList(),
            "Skip / Pass");
        if (chosen == null) return new ActionContext();

        var mat = chosen.Name!.Value.GetMaterial();
        // Only buildings of the chosen card's material qualify, under the same sharing filter.
        var targets = game.Players.Where(p => p != player)
            .SelectMany(p => p.Structures.Where(s => s.IsComplete && s.SiteMaterial == mat && IsShareableStairwayTarget(game, s))
                .Select(s => (player: p, structure: s)))
            .ToList();
        // This should stay non-empty, because the material was taken from the same target filter.
        // The check protects against the state changing between the two reads.
        if (!targets.Any()) return new ActionContext();

        var chosenTarget = _channel.ChooseOne(
            PowerTag(CardName.Stairway) + " Choose the building to enhance (makes its power public):",
            targets.Select(t => ($"{_fmt.Bold(t.player.Name)}'s {StructLabel(t.structure)}", t)).ToList());

        // The context names the stockpile card, the owner's index and the building to enhance.
        return new ActionContext { ChosenCard = chosen, TargetPlayerIndex = chosenTarget.player.PlayerIndex, TargetStructure = chosenTarget.structure };
    }

    /// <summary>
    /// A completed building qualifies only when it is not already public, is not Catacomb or
    /// Prison, and has no completion bonus of either kind.
    /// </summary>
    private static bool IsShareableStairwayTarget(GameState game, Structure s) =>
        !game.PublicStructures.Contains(s)
        && s.Name is not CardName.Catacomb and not CardName.Prison
        && !game.Powers.HasThinkerCompletionBonus(s.Name)
        && game.Powers.GetCompletionBonusRole(s.Name) == null;
}
