using System;

namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Senate: during each cleanup phase, if the player has a completed Senate,
/// they may take any number of Jack cards from opponents' camps. Claimed Jacks go into
/// the owner's hand. Decisions captured during simulation via SenateClaim.
/// </summary>
public class SenatePower : IBuildingPower
{
    public CardName Building => CardName.Senate;

    /// <inheritdoc />
    public void OnCleanup(GameState game, PlayerState player)
    {
        // Without a queued decision nothing is claimed, even if opponents hold Jacks.
        if (!game.SenateContexts.TryDequeue(out var context))
            return;

        foreach (var card in context.SenateClaimedJacks)
        {
            // A non-Jack throws after earlier Jacks in the list have already moved, so a bad list
            // partly applies.
            if (!card.IsJack)
                throw new InvalidOperationException("Senate can only claim Jack cards.");

            PlayerState? source = null;
            foreach (var p in game.Players)
            {
                // The owner's own camp is skipped, so only opponents' Jacks can be claimed.
                if (p == player) continue;
                if (p.CampCards.Contains(card))
                {
                    source = p;
                    break;
                }
            }
            if (source == null)
                throw new InvalidOperationException("Jack is not in any opponent's camp.");

            source.CampCards.Remove(card);
            player.Hand.Add(card);
        }
    }
}
