
namespace GloryToRome.Engine.Models;

/// <summary>
/// One Merchant material-bonus marker, worth <see cref="Value"/> points at scoring.
/// </summary>
public record MerchantBonus(Material Material)
{
    public const int Value = 3;
}

/// <summary>
/// One player's end-of-game score, split by source.
/// </summary>
public record PlayerScore
{
    public int PlayerIndex { get; init; }
    public string PlayerName { get; init; } = string.Empty;

    public int InfluenceVp { get; init; }
    public int VaultVp { get; init; }
    public int MerchantBonusVp { get; init; }
    public int BuildingBonusVp { get; init; }

    /// <summary>
    /// Set directly by the creator, not computed from the parts above.
    /// </summary>
    public int TotalVp { get; init; }
}
