/*
 * Describes the hooks through which a building's power changes the rules, with every member but
 * Building given a default that changes nothing. Value hooks return the currentValue passed in,
 * yes/no checks return false, event hooks do nothing, and CompletionBonusRole is null. An
 * implementation overrides only the members its building affects and leaves the rest inert.
 */
using GloryToRome.Engine;

namespace GloryToRome.Engine.Models;

public interface IBuildingPower
{
    /// <summary>
    /// This is the only member with no default, so every implementation must supply it.
    /// </summary>
    CardName Building { get; }

    /// <summary>
    /// Each of these returns currentValue by default, so a power that does not override one leaves
    /// that limit, refill size or action count exactly as it was passed in.
    /// </summary>
    int ModifyMaxClientele(PlayerState player, int currentValue) => currentValue;
    int ScaleMaxClientele(PlayerState player, int currentValue) => currentValue;
    int ModifyMaxVault(PlayerState player, int currentValue) => currentValue;
    int ModifyHandRefillSize(PlayerState player, int currentValue) => currentValue;
    int ModifyActionCount(PlayerState player, Role role, int currentValue) => currentValue;

    /// <summary>
    /// Defaults of false mean no material exception applies unless a power overrides these.
    /// </summary>
    bool CanUseMaterialForStructure(Card materialCard, Structure structure) => false;
    bool AllowsMaterialOnSelf(Card materialCard, Structure structure) => false;

    bool ForcesCompletionOnArchitectMaterial(PlayerState player, Structure structure) => false;

    /// <summary>
    /// The event hooks below have empty bodies by default, so an implementation reacts only to the
    /// events it overrides.
    /// </summary>
    void OnThinkerAction(GameState game, PlayerState player) { }

    void OnLeadOrFollow(GameState game, PlayerState player, Role role) { }
    void OnBeforeAction(GameState game, PlayerState player, Role role) { }
    void OnAfterAction(GameState game, PlayerState player, Role role, ActionResult result) { }

    void OnPatronAction(GameState game, PlayerState player) { }
    void OnLaborerAction(GameState game, PlayerState player) { }
    void OnLegionaryAction(GameState game, PlayerState player) { }
    void OnCraftsmanAction(GameState game, PlayerState player) { }
    void OnArchitectAction(GameState game, PlayerState player) { }
    void OnMerchantAction(GameState game, PlayerState player) { }

    void OnStructureCompleted(GameState game, PlayerState player, Structure structure) { }
    void OnClientHired(GameState game, PlayerState player, Card client) { }
    void OnCleanup(GameState game, PlayerState player) { }
    void OnAfterThinkerAction(GameState game, PlayerState player) { }

    /// <summary>
    /// With these left false, a Legionary victim cannot defend, and the attacker makes a single
    /// demand that the stockpile cannot satisfy.
    /// </summary>
    bool CanDefendLegionary(PlayerState victim, PlayerState attacker) => false;
    bool CanDemandAllOpponents(PlayerState attacker) => false;
    bool CanDemandFromStockpile(PlayerState attacker) => false;

    bool AllowsPatronHandHire(PlayerState player) => false;
    bool AllowsLaborerHandStockpile(PlayerState player) => false;
    bool AllowsPatronDeckDraw(PlayerState player) => false;
    bool AllowsMerchantHandVault(PlayerState player) => false;
    bool AllowsMerchantDeckDraw(PlayerState player) => false;
    bool AllowsArchitectPoolMaterial(PlayerState player) => false;
    bool AllowsCraftsmanDeckDraw(PlayerState player) => false;
    bool AllowsSingleActionOutOfTown(PlayerState player) => false;
    bool AllowsScriptoriumCompletion(PlayerState player) => false;
    bool AllowsAnySiteMaterial(PlayerState player, CardName foundationName) => false;
    bool AllowsPalaceMultiCardPlay(PlayerState player) => false;
    bool ActivatesOnMarbleFoundation(PlayerState player) => false;
    bool AllowsAnyCardForArchitect(PlayerState player) => false;
    bool AllowsReducedPetitionCount(PlayerState player) => false;   // temple power
    /// <summary>
    /// Unlike the checks above, these take no player, so an override cannot vary its answer by
    /// player state.
    /// </summary>
    bool AllowsLatrinePreDiscard => false;
    bool AllowsVomitoriumPreDiscard => false;
    bool GrantsTribunalDraw => false;
    bool GrantsThinkerCompletionBonus => false;

    /// <summary>
    /// Null means completing the structure grants no bonus role.
    /// </summary>
    Role? CompletionBonusRole => null;

    bool SatisfiesForumClientCondition(PlayerState player) => false;
    bool SatisfiesForumMaterialCondition(PlayerState player) => false;
}
