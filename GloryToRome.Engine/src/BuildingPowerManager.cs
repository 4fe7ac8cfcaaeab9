/*
 * Holds one building power per card name and answers rule queries and event hooks for a player by
 * consulting only the powers active for that player. The active set is recomputed on every call
 * from the player's structures. Complete structures count. Incomplete ones count only when a
 * complete structure's power reports marble-foundation activation and the structure counts as
 * marble. Each public structure whose name the player does not own counts too. Numeric queries
 * pass a base value through each active power in turn, boolean queries are true if any active
 * power agrees, and hooks call every active power in order. A few queries ask a structure's own
 * registered power directly instead of the active set.
 */
using GloryToRome.Engine.Models;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Engine.Models;

public class BuildingPowerManager
{
    /// <summary>
    /// Lookup from card name to power, used both to build the active set and for the direct
    /// per-building queries.
    /// </summary>
    private readonly Dictionary<CardName, IBuildingPower> _powers = new();

    /// <summary>
    /// Structures whose powers apply to every player without ownership or completion.
    /// </summary>
    public List<Structure> PublicStructures { get; } = new();

    /// <summary>
    /// Keyed by the name the power reports, so registering a second power for the same building
    /// replaces the first.
    /// </summary>
    public void Register(IBuildingPower power)
    {
        _powers[power.Building] = power;
    }

    /// <summary>
    /// Lazy iterator, re-evaluated on each enumeration. It yields the player's own structures
    /// first, then public ones, and that order fixes the order in which hooks run and modifiers are
    /// applied.
    /// </summary>
    private IEnumerable<IBuildingPower> GetActivePowers(PlayerState player)
    {
        // Snapshot taken when enumeration starts so both passes over the player's structures see
        // the same list.
        var activeStructures = player.Structures.ToList();

        // Detect if Marble Foundations is active for this player
        bool marbleFoundationsActive = false;
        // First pass: the mode turns on if any complete structure's power reports it activates for
        // this player; incomplete structures cannot switch it on.
        foreach (var s in activeStructures)
        {
            if (s.IsComplete && _powers.TryGetValue(s.Name, out var power) && power.ActivatesOnMarbleFoundation(player))
            {
                marbleFoundationsActive = true;
                break;
            }
        }

        foreach (var structure in activeStructures)
        {
            if (!_powers.TryGetValue(structure.Name, out var power)) continue;
            // Example: with the mode on, an incomplete Stone-sited structure holding one marble
            // material card yields its power; with the mode off, only complete structures do.
            bool activate = structure.IsComplete || (marbleFoundationsActive && CountsAsMarble(structure));
            if (activate)
                yield return power;
        }

        // Fallback: public structures active even without player ownership
        foreach (var pubStructure in PublicStructures)
        {
            // Matching is by name only, so a public structure the player also owns is never
            // yielded here, even when the owned copy is incomplete and was not yielded above.
            if (player.Structures.Any(s => s.Name == pubStructure.Name))
                continue; // Owned by player; already processed in activeStructures loop

            // No completion check applies to public structures.
            if (_powers.TryGetValue(pubStructure.Name, out var power))
                yield return power;
        }
    }

    /// <summary>
    /// Marble if the building's own card material is Marble, or if it sits on a Stone site and has
    /// at least one material card whose material is Marble; any other site gives false.
    /// </summary>
    private static bool CountsAsMarble(Structure structure)
    {
        if (CardNameExtensions.GetMaterial(structure.Name) == Material.Marble)
            return true;
        if (structure.SiteMaterial == Material.Stone)
            return structure.Materials.Any(m => CardNameExtensions.GetMaterial(m.Name.Value) == Material.Marble);
        return false;
    }

    // --- Query Methods (Called by Engine/UI) ---

    public int GetMaxClientele(PlayerState player)
    {
        // All additive modifiers run before any scaling pass, so scaling sees the fully modified
        // total: if one power adds 1 and another doubles, base 2 becomes 3 then 6, not 5.
        int max = player.MaxClientele;
        foreach (var power in GetActivePowers(player))
        {
            max = power.ModifyMaxClientele(player, max);
        }
        foreach (var power in GetActivePowers(player))
        {
            max = power.ScaleMaxClientele(player, max);
        }
        return max;
    }

    /// <summary>
    /// Each active power receives the running value and returns the next, in active-set order; with
    /// no active powers the player's base value is returned unchanged.
    /// </summary>
    public int GetMaxVault(PlayerState player)
    {
        int max = player.MaxVault;
        foreach (var power in GetActivePowers(player))
        {
            max = power.ModifyMaxVault(player, max);
        }
        return max;
    }

    public int GetHandRefillSize(PlayerState player)
    {
        int size = player.HandRefillSize;
        foreach (var power in GetActivePowers(player))
        {
            size = power.ModifyHandRefillSize(player, size);
        }
        return size;
    }

    /// <summary>
    /// The caller supplies the base count, so the same role can be adjusted from different starting
    /// values.
    /// </summary>
    public int GetActionCount(PlayerState player, Role role, int baseCount)
    {
        int count = baseCount;
        foreach (var power in GetActivePowers(player))
        {
            count = power.ModifyActionCount(player, role, count);
        }
        return count;
    }

    /// <summary>
    /// First asks every active power; failing that, asks the structure's own registered power even
    /// if that structure is incomplete or not active, so a building can accept a material on itself
    /// during construction.
    /// </summary>
    public bool CanUseMaterial(PlayerState player, Card materialCard, Structure structure)
    {
        // Check IBuildingPower objects
        bool powerCanUse = GetActivePowers(player).Any(p => p.CanUseMaterialForStructure(materialCard, structure));
        if (powerCanUse)
            return true;

        // Check IBuildingPower "use on self"
        if (_powers.TryGetValue(structure.Name, out var selfPower) && selfPower.AllowsMaterialOnSelf(materialCard, structure))
            return true;

        return false;
    }

    /// All buildings that are enabling <paramref name="materialCard"/> for <paramref name="structure"/>:
    /// every active building power that would allow it, plus the structure itself if it allows the card on
    /// itself. Empty when no power enables the combination.
    public IEnumerable<CardName> GetMaterialEnablingBuildings(PlayerState player, Card materialCard, Structure structure)
    {
        var buildings = GetActivePowers(player)
            .Where(p => p.CanUseMaterialForStructure(materialCard, structure))
            .Select(p => p.Building);

        if (_powers.TryGetValue(structure.Name, out var selfPower) && selfPower.AllowsMaterialOnSelf(materialCard, structure))
            buildings = buildings.Append(structure.Name);

        // Distinct drops the structure's own name when it both appears as an active power and
        // allows the card on itself.
        return buildings.Distinct();
    }

    /// <summary>
    /// Like every hook below, calls each active power once in active-set order, recomputing the set
    /// for this call.
    /// </summary>
    public void OnThinkerAction(GameState game, PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            power.OnThinkerAction(game, player);
    }

    public void OnLeadOrFollow(GameState game, PlayerState player, Role role)
    {
        foreach (var power in GetActivePowers(player))
            power.OnLeadOrFollow(game, player, role);
    }

    /// <summary>
    /// ActionDispatcher calls this before the handler and OnAfterAction after it; the after-hook
    /// recomputes the active set, so a structure completed during the action already takes part.
    /// </summary>
    public void OnBeforeAction(GameState game, PlayerState player, Role role)
    {
        foreach (var power in GetActivePowers(player))
            power.OnBeforeAction(game, player, role);
    }

    public void OnAfterAction(GameState game, PlayerState player, Role role, ActionResult result)
    {
        foreach (var power in GetActivePowers(player))
            power.OnAfterAction(game, player, role, result);
    }

    public void OnPatronAction(GameState game, PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            power.OnPatronAction(game, player);
    }

    public void OnLaborerAction(GameState game, PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            power.OnLaborerAction(game, player);
    }

    public void OnLegionaryAction(GameState game, PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            power.OnLegionaryAction(game, player);
    }

    public void OnCraftsmanAction(GameState game, PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            power.OnCraftsmanAction(game, player);
    }

    public void OnArchitectAction(GameState game, PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            power.OnArchitectAction(game, player);
    }

    public void OnMerchantAction(GameState game, PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            power.OnMerchantAction(game, player);
    }

    public void OnStructureCompleted(GameState game, PlayerState player, Structure structure)
    {
        foreach (var power in GetActivePowers(player))
            power.OnStructureCompleted(game, player, structure);
    }

    public void OnClientHired(GameState game, PlayerState player, Card client)
    {
        foreach (var power in GetActivePowers(player))
            power.OnClientHired(game, player, client);
    }

    public void OnCleanup(GameState game, PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            power.OnCleanup(game, player);
    }

    /// <summary>
    /// Only the victim's active powers are consulted; the attacker's buildings play no part.
    /// </summary>
    public bool CanDefendLegionary(PlayerState victim, PlayerState attacker)
    {
        return GetActivePowers(victim).Any(p => p.CanDefendLegionary(victim, attacker));
    }

    public bool CanDemandAllOpponents(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.CanDemandAllOpponents(player));
    }

    public bool CanDemandFromStockpile(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.CanDemandFromStockpile(player));
    }

    public bool HasForumClientConditionSatisfied(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.SatisfiesForumClientCondition(player));
    }

    public bool HasForumMaterialConditionSatisfied(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.SatisfiesForumMaterialCondition(player));
    }

    public bool CanHirePatronClientFromHand(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsPatronHandHire(player));
    }

    public bool CanStockpileFromHand(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsLaborerHandStockpile(player));
    }

    public bool CanDrawPatronFromDeck(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsPatronDeckDraw(player));
    }

    public bool CanVaultFromHand(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsMerchantHandVault(player));
    }

    public bool CanDrawMerchantFromDeck(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsMerchantDeckDraw(player));
    }

    public bool CanUsePoolForArchitectMaterial(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsArchitectPoolMaterial(player));
    }

    public bool CanDrawCraftsmanFromDeck(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsCraftsmanDeckDraw(player));
    }

    public bool AllowSingleActionOutOfTown(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsSingleActionOutOfTown(player));
    }

    public bool AllowScriptoriumCompletion(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsScriptoriumCompletion(player));
    }

    public bool AllowPalaceMultiCardPlay(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsPalaceMultiCardPlay(player));
    }

    /// <summary>
    /// Asks only the named foundation's own power, regardless of whether any structure of that name
    /// is complete or active; an unregistered name gives false.
    /// </summary>
    public bool AllowAnySiteMaterial(PlayerState player, CardName foundationName)
    {
        return _powers.TryGetValue(foundationName, out var power)
               && power.AllowsAnySiteMaterial(player, foundationName);
    }

    /// <summary>
    /// Looked up by the structure's name, not through the active set, so it applies while the
    /// structure is still being built.
    /// </summary>
    public bool ForcesCompletionOnArchitectMaterial(PlayerState player, Structure structure)
    {
        return _powers.TryGetValue(structure.Name, out var power)
               && power.ForcesCompletionOnArchitectMaterial(player, structure);
    }

    /// <summary>
    /// Player-independent flag on the registered power; false for an unregistered name.
    /// </summary>
    public bool HasThinkerCompletionBonus(CardName buildingName)
    {
        return _powers.TryGetValue(buildingName, out var power) && power.GrantsThinkerCompletionBonus;
    }

    /// <summary>
    /// Null both when the name is unregistered and when its power has no bonus role.
    /// </summary>
    public Role? GetCompletionBonusRole(CardName buildingName)
    {
        return _powers.TryGetValue(buildingName, out var power) ? power.CompletionBonusRole : null;
    }

    public bool AllowsAnyCardForArchitect(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsAnyCardForArchitect(player));
    }

    public bool AllowsReducedPetitionCount(PlayerState player)
    {
        return GetActivePowers(player).Any(p => p.AllowsReducedPetitionCount(player));
    }

    public void OnAfterThinkerAction(GameState game, PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            power.OnAfterThinkerAction(game, player);
    }

    /// <summary>
    /// Reads a flag property rather than a per-player method; returns true as soon as one active
    /// power sets it, and false when none do.
    /// </summary>
    public bool CanUseLatrinePreDiscard(PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            if (power.AllowsLatrinePreDiscard) return true;
        return false;
    }

    public bool CanUseVomitoriumPreDiscard(PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            if (power.AllowsVomitoriumPreDiscard) return true;
        return false;
    }

    // Returns true when any active power grants the Tribunal draw.
    public bool HasTribunalDraw(PlayerState player)
    {
        foreach (var power in GetActivePowers(player))
            if (power.GrantsTribunalDraw) return true;
        return false;
    }
}
