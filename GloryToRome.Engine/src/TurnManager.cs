/*
 * Runs one turn through its phases. StartTurn resets per-turn state, RecordLeaderChoice and
 * RecordFollowChoice move played cards into camps and collect follow decisions, then
 * BuildActionQueue gives each player an action count for the led role, in seat order from the
 * leader. AdvanceAction spends those actions one at a time until none remain, and ExecuteCleanup
 * returns camp cards, passes leadership and checks the end conditions. The queue list is also
 * stored as GameState.CurrentActionQueue, so building powers can change counts during the action
 * phase. The recording and advancing methods throw when called outside the matching
 * TurnState.Phase.
 */
using System.Linq;
using GloryToRome.Engine.Models.Actions;
using GloryToRome.Engine.Models.BuildingPowers;

namespace GloryToRome.Engine.Models;

public class TurnManager
{
    private readonly GameState _gameState;
    /// <summary>
    /// Replaced on every StartTurn, so StartTurn must run before any other turn method.
    /// </summary>
    public TurnState State { get; private set; }

    public TurnManager(GameState gameState)
    {
        _gameState = gameState;
    }

    public void StartTurn()
    {
        State = new TurnState(_gameState.LeaderIndex);
        // Context and decision queues are emptied so that entries left over from the previous turn
        // are not used by powers this turn.
        _gameState.CraftsmanActedPlayerIndices.Clear();
        _gameState.BathActionContexts.Clear();
        _gameState.SewerStockpileDecisions.Clear();
        _gameState.TribunalDrawDecisions.Clear();

        _gameState.TurnNumber++;
        _gameState.CurrentLedRole = null;

        _gameState.LegionaryResolvedPlayerIndices.Clear();

        // Per-player palace extras and action client counts start at zero; CircusMaximusPower
        // reads a missing role count as 0.
        foreach (var player in _gameState.Players)
        {
            player.PalaceExtraCards = 0;
            player.ActionClientCounts.Clear();
        }
    }

    public void RecordLeaderChoice(LeaderChoice choice, List<Card>? cards = null, Role? role = null, PlayKind kind = PlayKind.Single)
    {
        if (State.Phase != TurnPhase.LeaderDecision)
            throw new InvalidOperationException($"Cannot record leader choice in {State.Phase} phase.");

        // Thinking skips the follow and action phases entirely and goes straight to cleanup.
        if (choice == LeaderChoice.Think)
        {
            State.Phase = TurnPhase.Cleanup;
            return;
        }

        // Any lead other than Think needs cards, and an empty list throws just as null does.
        if (cards == null || cards.Count == 0)
            throw new ArgumentNullException(nameof(cards), "Cards must be played to lead.");

        var leader = _gameState.Players[_gameState.LeaderIndex];
        // Validation runs before any card moves, so a rejected lead leaves the hand and camp as
        // they were.
        CardPlayValidator.ValidateCardsInHand(cards, leader);
        var palaceAllowed = _gameState.Powers.AllowPalaceMultiCardPlay(leader);
        var craneAllowed = _gameState.Powers.AllowsAnyCardForArchitect(leader);
        var circusAllowed = _gameState.Powers.AllowsReducedPetitionCount(leader);
        // The validator takes the building permissions checked above and returns the role being
        // led.
        State.LedRole = CardPlayValidator.ValidateAndResolveLead(cards, role, _gameState.Version, kind, palaceAllowed, craneAllowed, circusAllowed);

        _gameState.CurrentLedRole = State.LedRole;

        foreach (var card in cards)
        {
            leader.Hand.Remove(card);
            leader.CampCards.Add(card);
        }

        // A Palace play of 3 cards records 2 extra cards; every other kind records 0.
        leader.PalaceExtraCards = kind == PlayKind.Palace ? cards.Count - 1 : 0;

        _gameState.Powers.OnLeadOrFollow(_gameState, leader, State.LedRole.Value);

        State.Phase = TurnPhase.FollowPhase;
        // Following starts with the seat after the leader.
        State.ActivePlayerIndex = GetNextPlayerIndex(_gameState.LeaderIndex);
    }

    public void RecordFollowChoice(int playerIndex, FollowChoice choice, List<Card>? cards = null, PlayKind kind = PlayKind.Single)
    {
        if (State.Phase != TurnPhase.FollowPhase)
            throw new InvalidOperationException($"Cannot record follow choice in {State.Phase} phase.");

        if (playerIndex != State.ActivePlayerIndex)
            throw new ArgumentException($"Expected player {State.ActivePlayerIndex} but got {playerIndex}.", nameof(playerIndex));

        // Choices are keyed by player index; their count decides when following is complete.
        State.FollowChoices[playerIndex] = choice;

        if (choice == FollowChoice.Follow)
        {
            if (cards == null || cards.Count == 0)
                throw new ArgumentNullException(nameof(cards), "Cards must be played to follow.");

            var follower = _gameState.Players[playerIndex];
            CardPlayValidator.ValidateCardsInHand(cards, follower);
            var palaceAllowed = _gameState.Powers.AllowPalaceMultiCardPlay(follower);
            var craneAllowed = _gameState.Powers.AllowsAnyCardForArchitect(follower);
            var circusAllowed = _gameState.Powers.AllowsReducedPetitionCount(follower);
            CardPlayValidator.ValidateAndResolveFollow(cards, State.LedRole!.Value, _gameState.Version, kind, palaceAllowed, craneAllowed, circusAllowed);

            foreach (var card in cards)
            {
                follower.Hand.Remove(card);
                follower.CampCards.Add(card);
            }

            follower.PalaceExtraCards = kind == PlayKind.Palace ? cards.Count - 1 : 0;
            _gameState.Powers.OnLeadOrFollow(_gameState, follower, State.LedRole!.Value);
        }

        // Following ends once every non-leader has answered, for example 3 choices with 4 players.
        if (State.FollowChoices.Count == _gameState.Players.Count - 1)
        {
            BuildActionQueue();

            // If no entry has any actions, the action phase is skipped and the turn goes straight
            // to Cleanup.
            var nextActionIndex = State.ActionQueue.FindIndex(entry => entry.Count > 0);
            if (nextActionIndex < 0)
            {
                State.Phase = TurnPhase.Cleanup;
                return;
            }

            State.Phase = TurnPhase.ActionPhase;
            State.ActionQueueIndex = nextActionIndex;
            State.ActivePlayerIndex = State.ActionQueue[nextActionIndex].PlayerIndex;
        }
        else
        {
            // The leader never follows, so their seat is passed over.
            var nextPlayerIndex = GetNextPlayerIndex(playerIndex);
            if (nextPlayerIndex == _gameState.LeaderIndex)
                nextPlayerIndex = GetNextPlayerIndex(nextPlayerIndex);

            State.ActivePlayerIndex = nextPlayerIndex;
        }
    }

    public void BuildActionQueue()
    {
        var queue = new List<(int PlayerIndex, int Count, int BaseAction, int InitialAction)>();

        var playerCount = _gameState.Players.Count;
        var startIndex = _gameState.LeaderIndex;

        for (int i = 0; i < playerCount; i++)
        {
            // Seats are visited from the leader onward, so with 4 players and leader 2 the queue
            // order is 2, 3, 0, 1.
            var index = (startIndex + i) % playerCount;
            var player = _gameState.Players[index];

            player.CaptureClienteleSnapshot();

            // The leader always gets 1 base action and a follower gets 1 only for Follow; a
            // non-leader with no recorded choice throws here.
            int isActive = index == startIndex || State.FollowChoices[index] == FollowChoice.Follow ? 1 : 0;
            int clientActions = CountMatchingClients(player, State.LedRole!.Value);
            // Clients count even for players who did not follow: a thinking player with 1 matching
            // client gets base 1, and a follower with 2 gets base 3.
            int baseAction = isActive + clientActions;
            int effectiveActions = _gameState.Powers.GetActionCount(player, State.LedRole!.Value, baseAction);
            // BaseAction keeps the value before powers so RecalculateActivePlayerActionCount can
            // apply them again. InitialAction starts as the granted count to compare against, and
            // entries with 0 actions stay in the queue.
            queue.Add((index, effectiveActions, baseAction, effectiveActions));
        }

        State.ActionQueue = queue;
        // The same list object is shared, so changes made through GameState affect this queue.
        _gameState.CurrentActionQueue = State.ActionQueue;
        State.ActionQueueIndex = 0;
    }

    public void AdvanceAction()
    {
        if (State.Phase != TurnPhase.ActionPhase)
            throw new InvalidOperationException($"Cannot advance action in {State.Phase} phase.");

        var entry = State.ActionQueue[State.ActionQueueIndex];
        // Spends one action; the entry is rebuilt because tuple elements in the list cannot be
        // changed in place.
        State.ActionQueue[State.ActionQueueIndex] = (entry.PlayerIndex, entry.Count - 1, entry.BaseAction, entry.InitialAction);

        // With actions left, the same player stays active.
        if (State.ActionQueue[State.ActionQueueIndex].Count > 0)
            return;

        // Only later entries are searched; entries before the current index are never revisited.
        for (int i = State.ActionQueueIndex + 1; i < State.ActionQueue.Count; i++)
        {
            if (State.ActionQueue[i].Count > 0)
            {
                State.ActionQueueIndex = i;
                State.ActivePlayerIndex = State.ActionQueue[i].PlayerIndex;
                return;
            }
        }

        // No later entry has actions, so the action phase ends.
        State.Phase = TurnPhase.Cleanup;
    }

    public void RecalculateActivePlayerActionCount()
    {
        // Outside the action phase, it returns without doing anything.
        if (State.Phase != TurnPhase.ActionPhase) return;

        var entry = State.ActionQueue[State.ActionQueueIndex];
        var player = _gameState.Players[entry.PlayerIndex];
        int recalculatedActions = _gameState.Powers.GetActionCount(player, State.LedRole!.Value, entry.BaseAction);

        // If the powers now grant more actions than were initially granted,
        // give the player the extra actions immediately.
        int extraActions = recalculatedActions - entry.InitialAction;
        // Counts only ever grow here, never shrink. With InitialAction 2 and powers now giving 4,
        // Count gains 2 and InitialAction becomes 4, so calling again without a further change
        // adds nothing.
        if (extraActions > 0)
        {
            State.ActionQueue[State.ActionQueueIndex] = (entry.PlayerIndex, entry.Count + extraActions, entry.BaseAction, recalculatedActions);
        }
    }

    public void ExecuteCleanup()
    {
        var playerCount = _gameState.Players.Count;
        // Cleanup hooks run in seat order from the leader while camp cards are still in place.
        for (int i = 0; i < playerCount; i++)
        {
            var player = _gameState.Players[(_gameState.LeaderIndex + i) % playerCount];
            _gameState.Powers.OnCleanup(_gameState, player);
        }

        foreach (var player in _gameState.Players)
        {
            foreach (var card in player.CampCards)
            {
                // Jacks go back to the jack pile and every other camp card goes to the pool.
                if (card.IsJack)
                    _gameState.JackPile.Add(card);
                else
                    _gameState.Pool.Add(card);
            }
            player.CampCards.Clear();
            player.ClearJustVaultedCards();
            player.PalaceExtraCards = 0;
        }

        // Leadership passes to the next seat: with 3 players, leader 2 becomes 0.
        _gameState.LeaderIndex = (_gameState.LeaderIndex + 1) % _gameState.Players.Count;

        // Forum wins are checked before the end conditions, which return early if the game is
        // already over.
        ForumWinChecker.CheckAll(_gameState);
        CheckEndGameConditions();
    }

    /// <summary>
    /// An empty deck is checked first, so it is reported even when the in-town sites are also
    /// exhausted; a game already over keeps its existing reason.
    /// </summary>
    private void CheckEndGameConditions()
    {
        if (_gameState.IsGameOver) return;

        if (_gameState.Deck.Count == 0)
        {
            _gameState.IsGameOver = true;
            _gameState.EndReason = GameEndReason.DeckExhausted;
            return;
        }

        if (_gameState.Sites.AreAllInTownSitesExhausted())
        {
            _gameState.IsGameOver = true;
            _gameState.EndReason = GameEndReason.SitesExhausted;
        }
    }

    /// <summary>
    /// Wraps around the table: with 3 players, index 2 is followed by 0.
    /// </summary>
    private int GetNextPlayerIndex(int currentIndex)
    {
        return (currentIndex + 1) % _gameState.Players.Count;
    }

    /// <summary>
    /// Counts the player's clients whose card role equals the led role.
    /// </summary>
    private static int CountMatchingClients(PlayerState player, Role ledRole)
    {
        return player.Clientele.Count(c => c.Name!.Value.GetRole() == ledRole);
    }
}

/// <summary>
/// Holds the state of a single turn; a new instance starts in LeaderDecision with the leader
/// active.
/// </summary>
public class TurnState
{
    public TurnPhase Phase { get; set; }
    public Role? LedRole { get; set; }
    public Dictionary<int, FollowChoice> FollowChoices { get; } = new();
    /// <summary>
    /// Count is the actions remaining, BaseAction the count before powers, and InitialAction the
    /// effective count most recently granted.
    /// </summary>
    public List<(int PlayerIndex, int Count, int BaseAction, int InitialAction)> ActionQueue { get; set; } = new();
    public int ActivePlayerIndex { get; set; }
    public int ActionQueueIndex { get; set; }

    public TurnState(int leaderIndex)
    {
        Phase = TurnPhase.LeaderDecision;
        ActivePlayerIndex = leaderIndex;
        LedRole = null;
        ActionQueueIndex = 0;
    }
}
