namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Storeroom: every client also counts as a Laborer client.
/// Forum requires a client of each non-Laborer role, plus a Laborer client
/// or a role with at least two clients.
/// </summary>
public class StoreroomPower : IBuildingPower
{
    public CardName Building => CardName.Storeroom;

    /// <inheritdoc />
    public int ModifyActionCount(PlayerState player, Role role, int currentValue)
    {
        if (role != Role.Laborer)
            return currentValue;

        // Every non-Laborer client adds one Laborer action; for example 5 clients with 2 Laborers
        // adds 3.
        int totalActions = player.ActionClientCounts.Values.Sum();
        int laborerActions = player.ActionClientCounts.GetValueOrDefault(Role.Laborer, 0);
        return currentValue + (totalActions - laborerActions);
    }

    /// <inheritdoc />
    public bool SatisfiesForumClientCondition(PlayerState player)
    {
        var byRole = player.Clientele
            .Where(c => c.Name.HasValue)
            .GroupBy(c => c.Name!.Value.GetRole())
            .ToDictionary(g => g.Key, g => g.Count());

        // Every role other than Laborer needs at least one client.
        if (Enum.GetValues<Role>().Where(r => r != Role.Laborer).Any(r => !byRole.ContainsKey(r)))
            return false;

        // Without a Laborer client, a role with two clients lets one of them stand in as the Laborer.
        if (!byRole.ContainsKey(Role.Laborer))
            return byRole.Values.Any(n => n >= 2);

        // A Laborer client plus every other role is enough.
        return true;
    }
}
