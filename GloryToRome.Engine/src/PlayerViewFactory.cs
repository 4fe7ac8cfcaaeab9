/*
 * Builds the snapshot one seat is allowed to see: shared counters, the pool, per-material site
 * counts, a public summary of every player, and the viewer's own hand card by card. Build checks
 * the seat first, then BuildSites and BuildPublic fill in their parts of the result.
 */
using System;
using System.Linq;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Engine.Models;

public static class PlayerViewFactory
{
    /// <summary>
    /// Builds what one seat may see: only the viewer's hand is listed card by card, other players
    /// show a hand count.
    /// </summary>
    public static PlayerViewData Build(GameState game, int viewerIndex, TurnPhase phase)
    {
        // The seat is checked before it is used to pick a player, so a bad seat fails with an
        // error naming viewerIndex.
        if (viewerIndex < 0 || viewerIndex >= game.Players.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(viewerIndex));
        }

        var viewer = game.Players[viewerIndex];
        // Arguments are positional, so their order must match the PlayerViewData constructor.
        return new PlayerViewData(
            viewerIndex,
            game.Version,
            game.TurnNumber,
            phase,
            game.CurrentLedRole,
            game.LeaderIndex,
            game.Deck.Count,
            game.JackPile.Count,
            game.Pool.Select(CardView.From).ToList(),
            BuildSites(game),
            game.Players.Select(p => BuildPublic(game, p)).ToList(),
            viewer.Hand.Select(CardView.From).ToList());
    }

    /// <summary>
    /// One entry per material, in enum order, with both in-town and out-of-town counts.
    /// </summary>
    private static List<SiteCountsView> BuildSites(GameState game)
    {
        // Every material gets an entry, with nothing filtered out, so a material with no sites
        // left still appears with its counts.
        return Enum.GetValues<Material>().Select(m => new SiteCountsView(
            m,
            game.Sites.GetInTownRemaining(m),
            game.Sites.GetOutOfTownRemaining(m))).ToList();
    }

    private static PlayerPublicView BuildPublic(GameState game, PlayerState p)
    {
        // Each vault is shown only as a count, but its just-vaulted cards are listed in full. The
        // clientele, vault and hand-refill limits come from game.Powers, so they can differ from
        // player to player.
        return new PlayerPublicView(
            p.PlayerIndex,
            p.Name,
            p.CardsInHand,
            p.Influence,
            game.Powers.GetMaxClientele(p),
            game.Powers.GetMaxVault(p),
            game.Powers.GetHandRefillSize(p),
            p.Clientele.Select(CardView.From).ToList(),
            p.Stockpile.Select(CardView.From).ToList(),
            p.Vault.Count,
            p.JustVaultedCards.Select(CardView.From).ToList(),
            p.CampCards.Select(CardView.From).ToList(),
            p.Structures.Select(StructureView.From).ToList(),
            p.InfluenceSites.Select(SiteView.From).ToList());
    }
}
