namespace GloryToRome.Engine.Models;

/// <summary>
/// Routes IGameInput calls to per-player IGameInput instances.
/// Allows different interactive instances (each representing a different player)
/// to provide decisions for their respective player.
/// </summary>
public sealed class PlayerRoutedGameInput : IGameInput
{
    private readonly IReadOnlyList<IGameInput> _byPlayer;

    public PlayerRoutedGameInput(IReadOnlyList<IGameInput> byPlayer)
    {
        // A missing or empty list is rejected at construction instead of failing on the first
        // routed call.
        if (byPlayer == null || byPlayer.Count == 0)
            throw new ArgumentException("At least one input is required.", nameof(byPlayer));

        // The list is indexed by PlayerIndex, so entry i must serve the player whose PlayerIndex
        // is i, with at least as many entries as players.
        _byPlayer = byPlayer;
    }

    /// <summary>
    /// Returns a router that serves the same input instance to every player — for GUIs and
    /// other implementations that behave identically regardless of who is asking.
    /// </summary>
    public static PlayerRoutedGameInput Shared(IGameInput shared, int playerCount)
        => new(Enumerable.Repeat(shared, playerCount).ToList());

    /// <summary>
    /// Each call is sent to the input owned by the player it asks about, not to the active player.
    /// </summary>
    private IGameInput For(PlayerState player) => _byPlayer[player.PlayerIndex];

    public (LeaderChoice choice, List<Card>? cards, Role? role, PlayKind kind) GetLeaderDecision(
        GameState game, PlayerState leader)
        => For(leader).GetLeaderDecision(game, leader);

    public (FollowChoice choice, List<Card>? cards, PlayKind kind) GetFollowDecision(
        GameState game, PlayerState player)
        => For(player).GetFollowDecision(game, player);

    public ThinkerOption GetThinkerOption(GameState game, PlayerState player)
        => For(player).GetThinkerOption(game, player);

    public ActionContext GetRoleActionContext(
        GameState game, PlayerState player, Role ledRole, int? actionBudget = null)
        => For(player).GetRoleActionContext(game, player, ledRole, actionBudget);

    public ActionContext GetThinkerDiscardContext(GameState game, PlayerState player)
        => For(player).GetThinkerDiscardContext(game, player);

    public IReadOnlyList<Card> PrepareCleanupContexts(
        GameState game, PlayerState player, IReadOnlyList<Card> availableJacks)
        => For(player).PrepareCleanupContexts(game, player, availableJacks);

    public List<Card> GetSewerStockpileContext(GameState game, PlayerState player)
        => For(player).GetSewerStockpileContext(game, player);

    public bool GetTribunalDrawDecision(GameState game, PlayerState player)
        => For(player).GetTribunalDrawDecision(game, player);
}
