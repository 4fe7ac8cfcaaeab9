namespace GloryToRome.Engine.Models;

public interface IGameInput
{
    (LeaderChoice choice, List<Card>? cards, Role? role, PlayKind kind) GetLeaderDecision(GameState game, PlayerState leader);
    (FollowChoice choice, List<Card>? cards, PlayKind kind) GetFollowDecision(GameState game, PlayerState player);
    ThinkerOption GetThinkerOption(GameState game, PlayerState player);
    ActionContext GetRoleActionContext(GameState game, PlayerState player, Role ledRole, int? actionBudget = null);
    ActionContext GetThinkerDiscardContext(GameState game, PlayerState player);
    /// <summary>
    /// Returns the Jacks chosen from availableJacks, which are to be used during cleanup.
    /// </summary>
    IReadOnlyList<Card> PrepareCleanupContexts(GameState game, PlayerState player, IReadOnlyList<Card> availableJacks);

    // Called during player's own turn when Sewer Stockpile is available.
    // Returns which stockpile cards (from all opponents) to add to camp. Empty = decline.
    List<Card> GetSewerStockpileContext(GameState game, PlayerState player) =>
        player.CampCards.Where(c => !c.IsJack).ToList();

    // Called during own turn when the player has K Tribunal in their vault.
    // Returns true to use the Draw 3 option (discard 1 Jack, draw 3). False = normal Draw 1.
    bool GetTribunalDrawDecision(GameState game, PlayerState player) => true;
}
