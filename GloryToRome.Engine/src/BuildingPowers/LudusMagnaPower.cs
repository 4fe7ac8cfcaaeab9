namespace GloryToRome.Engine.Models.BuildingPowers;

/// <summary>
/// Ludus Magna: each Merchant client also counts as a client of every other role.
/// Forum requires >= 1 Merchant and enough Merchants to stand in for the missing roles.
/// </summary>
public class LudusMagnaPower : IBuildingPower
{
    public CardName Building => CardName.LudusMagna;

    /// <inheritdoc />
    public int ModifyActionCount(PlayerState player, Role role, int currentValue)
    {
        // Merchants are not boosted by themselves, so a Merchant client is never counted twice.
        if (role == Role.Merchant)
            return currentValue;
        // For example two Merchant clients add 2 actions to every other role.
        int merchantClients = player.ActionClientCounts.GetValueOrDefault(Role.Merchant, 0);
        return currentValue + merchantClients;
    }

    /// <inheritdoc />
    public bool SatisfiesForumClientCondition(PlayerState player)
    {
        // Clients with no name are ignored in both counts.
        int merchantCount = player.Clientele.Count(c => c.Name.HasValue && c.Name.Value.GetRole() == Role.Merchant);
        if (merchantCount == 0)
            return false;

        var nonMerchantRoles = player.Clientele
            .Where(c => c.Name.HasValue && c.Name.Value.GetRole() != Role.Merchant)
            .Select(c => c.Name!.Value.GetRole())
            .ToHashSet();
        // Counts every role with no client, including Merchant itself, because Merchant is never
        // in the set; for example 6 roles, clients covering 3 non-Merchant roles, needs 3
        // Merchants.
        int requiredNonMerchant = Enum.GetValues<Role>().Count(r => !nonMerchantRoles.Contains(r));
        return merchantCount >= requiredNonMerchant;
    }
}
