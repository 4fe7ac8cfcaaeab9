/*
 * Lists and carries out a thinker's two choices. GetOptions offers only the choices whose source
 * pile is non-empty and can return an empty list. Execute dispatches to the matching private
 * method, which checks the pile again and throws if it is empty. Taking a Jack never ends the
 * game, but drawing can, because the game-over flag is checked after each card taken through
 * DeckDraw.Take.
 */
using System;
using System.Collections.Generic;

namespace GloryToRome.Engine.Models;

// Resolves a Thinker choice: take a Jack or draw from the deck.
public static class ThinkerAction
{
    public static List<ThinkerOption> GetOptions(GameState game)
    {
        var options = new List<ThinkerOption>();
        if (game.JackPile.Count > 0)
        {
            options.Add(ThinkerOption.TakeJack);
        }

        if (game.Deck.Count > 0)
        {
            options.Add(ThinkerOption.DrawFromDeck);
        }

        return options;
    }

    // Returns true if the game ended as a result of this choice.
    public static bool Execute(GameState game, PlayerState player, ThinkerOption option)
    {
        return option switch
        {
            ThinkerOption.TakeJack => ExecuteTakeJack(game, player),
            ThinkerOption.DrawFromDeck => ExecuteDrawFromDeck(game, player),
            _ => throw new ArgumentOutOfRangeException(nameof(option), option, "Unknown thinker option.")
        };
    }

    private static bool ExecuteTakeJack(GameState game, PlayerState player)
    {
        if (game.JackPile.Count == 0)
        {
            throw new InvalidOperationException("Cannot take a Jack - the Jack pile is empty.");
        }

        // Takes the last element as the top of the pile, so removing it does not shift the rest of
        // the list.
        var taken = game.JackPile[^1];
        game.JackPile.RemoveAt(game.JackPile.Count - 1);
        player.Hand.Add(taken);
        return false;
    }

    private static bool ExecuteDrawFromDeck(GameState game, PlayerState player)
    {
        if (game.Deck.Count == 0)
        {
            throw new InvalidOperationException("Cannot draw from deck - the deck is empty.");
        }

        // The refill target comes from game.Powers, not from the player's fixed HandRefillSize.
        var refillTarget = game.Powers.GetHandRefillSize(player);
        // Draws up to the target but always at least one card: a target of 5 with 2 in hand draws
        // 3, and with 6 in hand draws 1.
        var toDraw = Math.Max(1, refillTarget - player.CardsInHand);
        for (var i = 0; i < toDraw; i++)
        {
            player.Hand.Add(DeckDraw.Take(game));
            // Stops as soon as the game ends, returning true; the card just drawn stays in hand.
            if (game.IsGameOver)
            {
                return true;
            }
        }

        return false;
    }
}
