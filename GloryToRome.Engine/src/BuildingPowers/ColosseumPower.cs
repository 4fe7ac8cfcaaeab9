/*
 * After a legionary action that demanded at least one material, dequeues one context naming the
 * client to seize from each target. Each client is moved from an undefended target's clientele
 * into the attacker's vault while the vault has room. Seizing a non-jack legionary client also
 * removes one pending action from that target's entry in the game's current action queue, which is
 * the same list TurnManager steps through.
 */
using System.Collections.Generic;
using System.Linq;
using GloryToRome.Engine.Models.Actions;

namespace GloryToRome.Engine.Models.BuildingPowers;

public class ColosseumPower : IBuildingPower
{
    public CardName Building => CardName.Colosseum;

    public void OnLegionaryAction(GameState game, PlayerState player)
    {
        // With no demands on record, it returns before a context is dequeued, so the queued
        // context stays for a later action.
        if (game.LastLegionaryDemands == null || game.LastLegionaryDemands.Count == 0) return;

        if (!game.ColosseumContexts.TryDequeue(out var context)) return;

        var targets = LegionaryResolver.GetTargets(game, player);

        foreach (var target in targets)
        {
            // Targets that Powers.CanDefendLegionary reports as defended are skipped even when the
            // context names a client for them.
            if (!game.Powers.CanDefendLegionary(target, player))
            {
                if (context.ColosseumClienteleSeized.TryGetValue(target.PlayerIndex, out var client) && client != null)
                {
                    var material = client.Name!.Value.GetMaterial();
                    // A named client whose material was not demanded throws rather than being
                    // skipped.
                    if (!game.LastLegionaryDemands.Contains(material))
                    {
                        throw new InvalidOperationException($"Seized client material {material} does not match any demanded material.");
                    }

                    // The limit is checked again for each target, and the vault grows with every
                    // seizure. Once it is full, later named clients stay where they are and
                    // nothing is thrown.
                    int maxVault = game.Powers.GetMaxVault(player);
                    if (player.Vault.Count < maxVault)
                    {
                        // Throws if the named client is not in the target's clientele, before the
                        // vault is changed.
                        if (!target.Clientele.Remove(client))
                            throw new InvalidOperationException($"Client {client} is not in {target.Name}'s clientele.");
                        player.AddToVault(client);
                        // Only a non-jack legionary client costs the target an action; jacks and
                        // clients of other roles do not.
                        if (!client.IsJack && client.Name!.Value.GetRole() == Role.Legionary)
                        {
                            var actionQueue = game.CurrentActionQueue;
                            if (actionQueue != null)
                            {
                                int idx = actionQueue.FindIndex(e => e.PlayerIndex == target.PlayerIndex);
                                // The count is cut only while above zero, so it never goes
                                // negative; an entry of 2 becomes 1.
                                if (idx >= 0 && actionQueue[idx].Count > 0)
                                {
                                    var entry = actionQueue[idx];
                                    // Queue entries are value tuples, so the entry is rebuilt and
                                    // stored back; changing a copy would leave the queue as it
                                    // was.
                                    actionQueue[idx] = (entry.PlayerIndex, entry.Count - 1, entry.BaseAction, entry.InitialAction);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
