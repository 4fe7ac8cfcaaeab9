namespace GloryToRome.Engine.Models;

/// <summary>
/// Static rules data for one order card, as CardCatalogue lists it.
/// </summary>
public sealed class CardData
{
    public required CardName Name { get; init; }
    public required Material Material { get; init; }
    public required Role Role { get; init; }
    public required int Value { get; init; }
    public string FunctionDescription { get; init; } = string.Empty;
    /// <summary>Null when the card is in both editions.</summary>
    public GameVersion? ExclusiveVersion { get; init; }

    /// <summary>
    /// A card's Role and Value are the ones MaterialRoleMap gives its Material.
    /// </summary>
    public void Validate()
    {
        if (Role != MaterialRoleMap.GetRole(Material))
            throw new InvalidOperationException($"Card {Name} has role {Role}, but {Material} maps to {MaterialRoleMap.GetRole(Material)}");
        if (Value != MaterialRoleMap.GetValue(Material))
            throw new InvalidOperationException($"Card {Name} has value {Value}, but {Material} is worth {MaterialRoleMap.GetValue(Material)}");
    }
}
