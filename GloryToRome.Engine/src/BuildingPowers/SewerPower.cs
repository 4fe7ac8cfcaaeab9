using System;
using System.Linq;

namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Sewer: during each cleanup phase, if the player has a completed Sewer, they may move any
/// non-Jack cards from their camps into their stockpile. Decisions captured during simulation
/// via SewerStockpileDecision.
/// </summary>
public class SewerPower : IBuildingPower
{
    public CardName Building => CardName.Sewer;

    /// <inheritdoc />
    public void OnCleanup(GameState game, PlayerState player)
    {
        // Jacks always stay in camp.
        var campCards = player.CampCards.Where(c => !c.IsJack).ToList();
        if (campCards.Count == 0)
            return;

        List<Card> toMove;
        // A queued decision limits the move to the chosen cards; with none queued every non-Jack
        // camp card moves.
        if (game.SewerStockpileDecisions.TryDequeue(out var chosen))
        {
            // Chosen cards not in the camp are dropped rather than rejected.
            toMove = campCards.Where(c => chosen.Contains(c)).ToList();
        }
        else
        {
            toMove = campCards;
        }

        foreach (var card in toMove)
        {
            player.CampCards.Remove(card);
            player.Stockpile.Add(card);
        }
    }
}
