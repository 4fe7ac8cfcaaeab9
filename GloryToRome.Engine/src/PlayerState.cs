/*
 * Holds one player's card zones and derives the player's limits from influence. Influence is a
 * flat 2 plus the values of the influence sites, and both the clientele cap and the vault cap
 * equal it. Vaulting through AddToVault also records the card in JustVaultedCards, which keeps
 * growing until ClearJustVaultedCards is called. CaptureClienteleSnapshot rebuilds
 * ActionClientCounts from the clientele at call time, so later hires are not counted until it runs
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GloryToRome.Engine.Models;

// Per-player state container for Glory to Rome, holding a player's hand, clientele, stockpile, vault, structures, influence sites, and camp cards alongside optional per-session state like the palace bonus card count and this turn's client activation snapshot.
public class PlayerState
{
    public string Name { get; }

    public int PlayerIndex { get; }

    public int PalaceExtraCards { get; set; }

    public void CaptureClienteleSnapshot()
    {
        // Clearing first drops roles whose clients have since left, so no stale counts survive.
        ActionClientCounts.Clear();
        foreach (var card in Clientele)
        {
            // Cards with no name count toward no role.
            if (card.Name is not { } cardName) continue;
            var role = cardName.GetRole();
            // GetValueOrDefault supplies 0 for a role not yet seen, so two clients of the same
            // role give a count of 2.
            ActionClientCounts[role] = ActionClientCounts.GetValueOrDefault(role) + 1;
        }
    }

    public int BaseInfluence => 2;

    /// <summary>
    /// For example, sites worth 1 and 3 give 2 + 1 + 3 = 6.
    /// </summary>
    public int Influence => BaseInfluence + InfluenceSites.Sum(s => s.Value);

    public PlayerState(string name, int playerIndex)
    {
        Name = name;
        PlayerIndex = playerIndex;
    }

    public List<Card> Hand { get; } = [];

    public List<Card> Clientele { get; } = [];

    public List<Card> Stockpile { get; } = [];

    public List<Card> Vault { get; } = [];

    public List<Structure> Structures { get; } = [];

    public List<Site> InfluenceSites { get; } = [];

    public List<Card> CampCards { get; } = [];

    public Dictionary<Role, int> ActionClientCounts { get; } = [];

    // Cards vaulted since the list was last cleared.
    public List<Card> JustVaultedCards { get; } = [];

    public void AddInfluenceSite(Site site)
    {
        InfluenceSites.Add(site);
    }

    public void RemoveInfluenceSite(Site site)
    {
        // Remove returns false when the site is absent, and that case throws instead of being
        // ignored.
        if (!InfluenceSites.Remove(site))
        {
            throw new InvalidOperationException(
                $"Site {site} is not in {Name}'s influence collection.");
        }
    }

    public int MaxClientele => Influence;

    public int MaxVault => Influence;

    public int HandRefillSize => 5;

    public int CardsInHand => Hand.Count;

    public bool HasCompletedStructure(CardName name)
    {
        return Structures.Any(s => s.IsComplete && s.Name == name);
    }

    /// <summary>
    /// Returns a new list, so adding to or removing from it leaves Structures unchanged.
    /// </summary>
    public List<Structure> GetCompletedStructures()
    {
        return Structures.Where(s => s.IsComplete).ToList();
    }

    public List<Structure> GetIncompleteStructures()
    {
        return Structures.Where(s => !s.IsComplete).ToList();
    }

    /// <summary>
    /// Unlike HasCompletedStructure, this also counts foundations that are still incomplete.
    /// </summary>
    public bool HasFoundationOrStructure(CardName name)
    {
        return Structures.Any(s => s.Name == name);
    }

    public bool CanHireClient()
    {
        // Strict less-than: with influence 4 and four clients, no further hire is allowed.
        return Clientele.Count < MaxClientele;
    }

    public bool CanAddToVault()
    {
        return Vault.Count < MaxVault;
    }

    public void AddToVault(Card card)
    {
        // There is no cap check here; CanAddToVault is the separate test against MaxVault.
        Vault.Add(card);
        JustVaultedCards.Add(card);
    }

    public void ClearJustVaultedCards()
    {
        JustVaultedCards.Clear();
    }
}
