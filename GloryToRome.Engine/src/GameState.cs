namespace GloryToRome.Engine.Models;

/// <summary>
/// Shared table state for one game. The pending-effect queues hold work raised when a player other
/// than the current one completes a building, to be drained in first-in order.
/// </summary>
public class GameState
{
    public GameVersion Version { get; }
    public BuildingPowerManager Powers { get; } = new();
    /// <summary>
    /// The list is owned by Powers, so adding or removing through either property changes the same
    /// public structure list.
    /// </summary>
    public List<Structure> PublicStructures => Powers.PublicStructures;
    public List<PlayerState> Players { get; }
    public List<Card> Deck { get; }
    public List<Card> Pool { get; }
    public List<Card> JackPile { get; }
    public SiteSupply Sites { get; }
    /// <summary>Merchant bonus card names (only the fixed arrangement matters — each card pairs with a site).</summary>
    public List<MerchantBonus> MerchantBonuses { get; }
    /// <summary>Completion bonus contexts queued from non-current-player structure completions requiring immediate action.</summary>
    public Queue<Func<ActionContext>> CompletionBonusContexts { get; } = new();
    /// <summary>Thinker discard contexts queued from non-current-player completions.</summary>
    public Queue<ActionContext> ThinkerDiscardContexts { get; } = new();
    /// <summary>Bath ×2 action role+budget contexts queued from non-current-player Bath completions.</summary>
    public Queue<Func<Card, ActionContext>> BathActionContexts { get; } = new();
    /// <summary>Prison +3 Jacks role+budget contexts queued from non-current-player Prison completions.</summary>
    public Queue<ActionContext> PrisonCompletionContexts { get; } = new();
    /// <summary>Stairway of Honour ×2 follow action contexts queued from non-current-player completions.</summary>
    public Queue<Func<ActionContext>> StairwayContexts { get; } = new();
    /// <summary>Sewer Stockpile liquidate decisions queued from non-current-player completions.
    /// Each entry is the list of ALL opponents' stockpile cards (deduplicated) that the completer may pile.</summary>
    public Queue<List<Card>> SewerStockpileDecisions { get; } = new();
    /// <summary>Tribunal K draw decisions queued from non-current-player Tribunal K completions.
    /// true = draw 3 instead of 1.</summary>
    public Queue<bool> TribunalDrawDecisions { get; } = new();
    /// <summary>Player indices who have completed a Craftsman action this turn.
    /// Used to block reuse of Labyrinth Junk and Forum Jacks powers.</summary>
    public HashSet<int> CraftsmanActedPlayerIndices { get; } = new();
    /// <summary>Player indices whose most-recent Legionary action has been fully resolved.
    /// Used to enforce the rule that Legionary must resolve before any other action.</summary>
    public HashSet<int> LegionaryResolvedPlayerIndices { get; } = new();
    /// <summary>Domus Aurea discard contexts queued from non-current-player completions.</summary>
    public Queue<ActionContext> DomusAureaContexts { get; } = new();
    /// <summary>Colosseum discard contexts queued from non-current-player completions.</summary>
    public Queue<ActionContext> ColosseumContexts { get; } = new();
    /// <summary>Senate discard contexts queued from non-current-player completions.</summary>
    public Queue<ActionContext> SenateContexts { get; } = new();
    /// <summary>Human-readable log of every play action taken this game, used at game end to show any unfinished foundation cards.</summary>
    public ActionLog ActionLog { get; } = new();

    /// <summary>
    /// The demands and outcome of the most recent Legionary stay set until overwritten, so a reader
    /// must not treat a non-null value as belonging to the current action.
    /// </summary>
    public IReadOnlyList<Material>? LastLegionaryDemands { get; set; }
    public LegionaryResolution? LastLegionaryResolution { get; set; }

    /// <summary>
    /// Null when no action is in progress. Shares TurnState.ActionQueue's list and element names.
    /// </summary>
    public List<(int PlayerIndex, int Count, int BaseAction, int InitialAction)>? CurrentActionQueue { get; set; }
    public Role? CurrentLedRole { get; set; }

    public int LeaderIndex { get; set; }
    /// <summary>False in a training game: no building powers, and no building VP at scoring.</summary>
    public bool BuildingPowersEnabled { get; set; } = true;




    public int TurnNumber { get; set; }
    /// <summary>
    /// Leader throws if LeaderIndex is outside Players, so LeaderIndex has to stay in range
    /// whenever Players changes.
    /// </summary>
    public PlayerState Leader => Players[LeaderIndex];
    public bool IsGameOver { get; set; }
    public GameEndReason? EndReason { get; set; }
    /// <summary>
    /// Meant to be set only alongside IsGameOver and EndReason. Null means the game ended, if at
    /// all, without a single instant winner.
    /// </summary>
    public int? InstantWinnerIndex { get; set; }

    /// <summary>
    /// The lists are stored as passed, not copied, so the caller and this state share them and
    /// later changes on either side show up in both.
    /// </summary>
    public GameState(
        GameVersion version,
        List<PlayerState> players,
        List<Card> deck,
        List<Card> pool,
        List<Card> jackPile,
        SiteSupply sites,
        List<MerchantBonus> merchantBonuses,
        int leaderIndex)
    {
        Version = version;
        Players = players;
        Deck = deck;
        Pool = pool;
        JackPile = jackPile;
        Sites = sites;
        MerchantBonuses = merchantBonuses;
        LeaderIndex = leaderIndex;
        // A new state always starts unfinished, whatever the caller has set up in the player
        // lists.
        IsGameOver = false;
        EndReason = null;
    }
}
