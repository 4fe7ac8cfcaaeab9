using GloryToRome.Engine.Models.BuildingPowers;

namespace GloryToRome.Engine.Models;

/// <summary>
/// Main game loop driver. Orchestrates turns until the game ends.
/// Uses IGameInput for player decisions, IScreenManager for presentation.
/// </summary>
public class GameLoop
{
    private readonly GameState _game;
    private readonly TurnManager _turnManager;
    private readonly ActionDispatcher _dispatcher;
    private readonly IGameInput _input;
    private readonly IScreenManager _screenManager;

    /// <summary>
    /// Player who last received a handoff during the action phase. Avoids repeating
    /// <see cref="IScreenManager.ShowPlayerView"/>/handoff when the same player acts again.
    /// </summary>
    private int? _lastActionPlayerIndex;

    public GameLoop(
        GameState game,
        TurnManager turnManager,
        ActionDispatcher dispatcher,
        IGameInput input,
        IScreenManager? screenManager = null)
    {
        _game = game;
        _turnManager = turnManager;
        _dispatcher = dispatcher;
        _input = input;
        // A missing screen manager falls back to one that does nothing, so the loop never has to
        // null-check presentation calls.
        _screenManager = screenManager ?? new NullScreenManager();
    }

    /// <summary>
    /// Run game — turns continue until the game ends.
    /// </summary>
    public void Run()
    {
        while (!_game.IsGameOver)
        {
            RunTurn();
        }

        // Record game-over event
        _game.ActionLog.Add(_game.TurnNumber, new GameOverEvent(_game.EndReason));

        // Scoring runs only after the loop exits, so an instant win and a normal ending both reach
        // the same result screen.
        var result = ScoreCalculator.Calculate(_game, isTrainingGame: !_game.BuildingPowersEnabled);
        _screenManager.ShowGameResult(result, _game);
    }

    /// <summary>
    /// Executes one full turn: leader → followers → action phase → cleanup.
    /// One player decision per loop iteration for clear handoff management.
    /// </summary>
    private void RunTurn()
    {
        _turnManager.StartTurn();
        // Reset every turn so the first action of a turn always shows a handoff, even when the
        // last player of the previous turn acts first.
        _lastActionPlayerIndex = null;

        // ── Snapshot before state for summary ────────────────────────────
        var leader = _game.Players[_game.LeaderIndex];
        // Counts are captured before any decision so the summary can show how much the deck and
        // pool changed during this turn.
        var deckBefore = _game.Deck.Count;
        var poolBefore = _game.Pool.Count;

        // ── Leader decision ──────────────────────────────────────────────
        _screenManager.PlayerHandoff(leader.Name, _game.ActionLog);
        _screenManager.ShowPlayerView(_game, leader, TurnPhase.LeaderDecision);
        var (choice, cards, role, playKind) = _input.GetLeaderDecision(_game, leader);
        _turnManager.RecordLeaderChoice(choice, cards, role, playKind);

        if (choice == LeaderChoice.Think)
        {
            ExecuteThinkerAction(leader);
            // A Thinker action can end the game; returning here skips cleanup and the summary, and
            // Run then stops looping.
            if (_game.IsGameOver)
                return;
        }
        else
        {
            // LedRole is read with Value, so RecordLeaderChoice must set it for every choice other
            // than Thinker.
            _game.ActionLog.Add(_game.TurnNumber, new LeadEvent(leader.PlayerIndex, leader.Name, _turnManager.State.LedRole!.Value));

            // ── Follower decisions ────────────────────────────────────────
            while (_turnManager.State.Phase == TurnPhase.FollowPhase)
            {
                // A false result means the game ended mid-turn; cleanup is skipped just as in the
                // Thinker case.
                if (!ProcessNextFollower())
                    return;
            }

            // ── Action phase ──────────────────────────────────────────────
            while (_turnManager.State.Phase == TurnPhase.ActionPhase)
            {
                if (!ProcessNextRoleAction())
                    return;
            }
        }

        // ── Cleanup ───────────────────────────────────────────────────────

        PrepareForCleanup();
        _turnManager.ExecuteCleanup();

        // ── Turn summary ─────────────────────────────────────────────────
        var summaryData = new TurnSummaryData(
            _game.TurnNumber,
            leader.PlayerIndex,
            leader.Name,
            _game.CurrentLedRole,
            deckBefore,
            _game.Deck.Count,
            poolBefore,
            _game.Pool.Count,
            _game.ActionLog.GetTurnEvents(_game.TurnNumber));
        _screenManager.ShowTurnSummary(summaryData);
    }

    /// <summary>Process one follower's decision. Returns false if game ended.</summary>
    private bool ProcessNextFollower()
    {
        var followerIndex = _turnManager.State.ActivePlayerIndex;
        var follower = _game.Players[followerIndex];
        _screenManager.PlayerHandoff(follower.Name, _game.ActionLog);
        _screenManager.ShowPlayerView(_game, follower, TurnPhase.FollowPhase);

        var (choice, cards, playKind) = _input.GetFollowDecision(_game, follower);
        _turnManager.RecordFollowChoice(followerIndex, choice, cards, playKind);

        if (choice == FollowChoice.Follow)
        {
            _game.ActionLog.Add(_game.TurnNumber,
                new FollowEvent(follower.PlayerIndex, follower.Name,
                    _turnManager.State.LedRole!.Value));
        }

        // A follower who chose Thinker resolves it immediately.
        if (choice == FollowChoice.Think)
        {
            ExecuteThinkerAction(follower);
            if (_game.IsGameOver)
                return false;
        }

        return true;
    }

    /// <summary>Process one player's role action. Returns false if game ended.</summary>
    private bool ProcessNextRoleAction()
    {
        var actionPlayerIndex = _turnManager.State.ActivePlayerIndex;
        var actionPlayer = _game.Players[actionPlayerIndex];

        // The same player may act again; skip the extra handoff screens in that case.
        if (actionPlayerIndex != _lastActionPlayerIndex)
        {
            _screenManager.PlayerHandoff(actionPlayer.Name, _game.ActionLog);
            _lastActionPlayerIndex = actionPlayerIndex;
            _screenManager.ShowPlayerView(_game, actionPlayer, TurnPhase.ActionPhase);
        }

        var context = _input.GetRoleActionContext(_game, actionPlayer,
            _turnManager.State.LedRole!.Value);
        // The dispatcher may set LastLegionaryResolution; it is read immediately afterwards so it
        // is reported for this action only.
        _dispatcher.Dispatch(_turnManager.State.LedRole!.Value, _game, actionPlayer, context);

        // Publish Legionary Demand resolution to UI and log. Cleared once reported.
        var legionaryRes = _game.LastLegionaryResolution;
        if (legionaryRes is not null)
        {
            _screenManager.ShowLegionaryResolution(legionaryRes, actionPlayer, _game.Players);
            _game.ActionLog.Add(_game.TurnNumber,
                new LegionaryDemandEvent(actionPlayer.PlayerIndex, actionPlayer.Name, legionaryRes));
            // Both fields are cleared so a later action cannot report the same resolution a second
            // time.
            _game.LastLegionaryResolution = null;
            _game.LastLegionaryDemands = null;
        }

        // This check comes after the Legionary report so the last demand is still shown and logged
        // when it ends the game.
        if (_game.IsGameOver)
            return false;

        // Recalculated before advancing, since the action just taken may have changed how many
        // actions this player gets.
        _turnManager.RecalculateActivePlayerActionCount();
        _turnManager.AdvanceAction();
        // When the out-of-town single-action power applies, laying an out-of-town foundation costs
        // only the one advance above.
        var skipOutOfTownAdvance = context.UseOutOfTownSingleAction
            && _game.Powers.AllowSingleActionOutOfTown(actionPlayer);
        // An out-of-town foundation normally uses up a second action; the phase check keeps the
        // second advance from going past the end of the action phase.
        if (context.BuildMode == BuildMode.LayFoundation
            && context.IsOutOfTownSite
            && !skipOutOfTownAdvance
            && _turnManager.State.Phase == TurnPhase.ActionPhase)
            _turnManager.AdvanceAction();

        // Once this player's actions are exhausted (the action phase ended or another
        // player became active), a player who acted as Craftsman may use an Academy.
        if (!(_turnManager.State.Phase == TurnPhase.ActionPhase
            && _turnManager.State.ActivePlayerIndex == actionPlayerIndex)
            && _game.CraftsmanActedPlayerIndices.Contains(actionPlayerIndex))
        {
            // Reached only once the player has no actions left, so the Academy Thinker comes after
            // all of its Craftsman actions.
            ExecuteAcademyThinkerIfActive(actionPlayer);
        }

        // The Academy Thinker may have drawn the deck empty and ended the game.
        return !_game.IsGameOver;
    }

    private void ExecuteAcademyThinkerIfActive(PlayerState player)
    {
        // Only a completed Academy counts; an unfinished structure with that name does nothing.
        var hasAcademy = player.Structures.Any(s => s.IsComplete && s.Name == CardName.Academy);
        if (!hasAcademy)
            return;

        _screenManager.PlayerHandoff(player.Name, _game.ActionLog);
        _screenManager.ShowPlayerView(_game, player, TurnPhase.ActionPhase);
        ExecuteThinkerWithHooks(player, isAcademy: true);
    }

    /// <summary>
    /// Before cleanup runs, fires the Sewer pick and the Senate Jack pick for each
    /// player in leader→… turn order so the per-player information barrier stays intact.
    /// Stores contexts on GameState for CleanupManager to consume.
    /// </summary>
    private void PrepareForCleanup()
    {
        // Shared across players so a Jack chosen by an earlier player in turn order cannot be
        // offered to a later one.
        var claimedJacks = new HashSet<Card>();
        var playerCount = _game.Players.Count;

        for (var offset = 0; offset < playerCount; offset++)
        {
            // Walks from the leader in seat order, e.g. leader 3 of 4 players gives 3, 0, 1, 2.
            var playerIndex = (_game.LeaderIndex + offset) % playerCount;
            var player = _game.Players[playerIndex];

            // Sewer is treated as active only when the player has a camp card that is not a Jack,
            // so the player is never asked to pick from nothing.
            var sewerActive = player.Structures.Any(s => s.IsComplete && s.Name == CardName.Sewer)
                && player.CampCards.Any(c => !c.IsJack);
            var senateActive = player.Structures.Any(s => s.IsComplete && s.Name == CardName.Senate);
            var jackCandidates = senateActive
                ? _game.Players
                    .Select((_, o) => _game.Players[(_game.LeaderIndex + o) % playerCount])
                    .Where(p => p != player)
                    .SelectMany(p => p.CampCards.Where(c => c.IsJack && !claimedJacks.Contains(c)))
                    .ToList()
                : [];

            // A handoff is shown only when a decision is actually needed, so an empty Senate
            // choice does not reveal anyone's view.
            if (sewerActive || (senateActive && jackCandidates.Count > 0))
            {
                _screenManager.PlayerHandoff(player.Name, _game.ActionLog);
                _screenManager.ShowPlayerView(_game, player, TurnPhase.ActionPhase);
            }

            if (sewerActive)
                _game.SewerStockpileDecisions.Enqueue(_input.GetSewerStockpileContext(_game, player));
            if (senateActive)
            {
                // Every chosen Jack is recorded as claimed right away, before the next player's
                // candidates are built.
                foreach (var chosen in _input.PrepareCleanupContexts(_game, player, jackCandidates))
                    claimedJacks.Add(chosen);
            }
        }
    }

    /// <summary>
    /// Executes a Thinker action in one of two contexts:
    ///   - isAcademy=false: player chose Thinker as leader or follower.
    ///   - isAcademy=true: player finished its Craftsman actions and has an Academy complete.
    /// </summary>
    private void ExecuteThinkerAction(PlayerState player) => ExecuteThinkerWithHooks(player, isAcademy: false);

    private void ExecuteThinkerWithHooks(PlayerState player, bool isAcademy)
    {
        var canUseLatrinePreDiscard = _game.Powers.CanUseLatrinePreDiscard(player);
        var canUseVomitoriumPreDiscard = _game.Powers.CanUseVomitoriumPreDiscard(player);
        if (canUseLatrinePreDiscard || canUseVomitoriumPreDiscard)
        {
            // Collect the discard context once; each applicable power gets its own queued entry.
            var thinkerContext = _input.GetThinkerDiscardContext(_game, player);
            if (canUseLatrinePreDiscard)
                _game.ThinkerDiscardContexts.Enqueue(thinkerContext);
            if (canUseVomitoriumPreDiscard)
                _game.ThinkerDiscardContexts.Enqueue(thinkerContext);
        }

        // Powers are notified before the option is chosen, so anything they change is visible when
        // the player chooses.
        _game.Powers.OnThinkerAction(_game, player);
        var option = _input.GetThinkerOption(_game, player);
        // Hand size before and after gives the number of cards gained, e.g. 3 before and 5 after
        // logs 2.
        var handBefore = player.Hand.Count;
        ThinkerAction.Execute(_game, player, option);

        if (option == ThinkerOption.DrawFromDeck)
            _game.ActionLog.Add(_game.TurnNumber,
                new ThinkerEvent(player.PlayerIndex, player.Name, isAcademy, false, player.Hand.Count - handBefore));
        else
            _game.ActionLog.Add(_game.TurnNumber,
                new ThinkerEvent(player.PlayerIndex, player.Name, isAcademy, true, 0));

        // Capture Tribunal draw context for any Thinker action choice.
        if (_game.Powers.HasTribunalDraw(player))
            _game.TribunalDrawDecisions.Enqueue(_input.GetTribunalDrawDecision(_game, player));

        // Called after logging and the Tribunal capture, so these hooks see the finished Thinker
        // action.
        _game.Powers.OnAfterThinkerAction(_game, player);
    }
}
