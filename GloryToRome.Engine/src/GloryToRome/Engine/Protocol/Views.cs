using GloryToRome.Engine.Models;

namespace GloryToRome.Engine.Protocol;

/// <summary>A single Influence Site as shown on a board (Rule 1.6).</summary>
public sealed record SiteView(Material Material, int Value, bool IsOutOfTown, string AcquisitionNote)
{
    /// <summary>
    /// Record value equality makes two views of sites with the same material, value, location and
    /// note compare equal.
    /// </summary>
    public static SiteView From(Site site) =>
        new(site.Material, site.Value, site.IsOutOfTown, site.AcquisitionNote);
}

/// <summary>A Building under construction or completed, with its material stack.</summary>
public sealed record StructureView(
    CardName Name,
    Material SiteMaterial,
    int SiteValue,
    IReadOnlyList<CardView> Materials,
    bool IsComplete,
    string AcquisitionNote)
{
    /// <summary>
    /// ToList builds a new list in the structure's material order, so later changes to the
    /// structure's stack do not show in this view. Record equality compares that list by reference,
    /// so two views made from one structure are never equal.
    /// </summary>
    public static StructureView From(Structure structure) =>
        new(structure.Name, structure.SiteMaterial, structure.SiteValue,
            structure.Materials.Select(CardView.From).ToList(),
            structure.IsComplete, structure.AcquisitionNote);
}

/// <summary>How many Sites of a Material are on a board, split by location (Rule 1.6c).</summary>
public sealed record SiteCountsView(Material Material, int InTown, int OutOfTown);

/// <summary>
/// One player's board as seen by the table (Rule 4.1). The hand and the vault
/// are reported as counts only; the other areas are listed card by card.
/// </summary>
public sealed record PlayerPublicView(
    int PlayerIndex,
    string Name,
    int HandCount,
    int Influence,
    int MaxClientele,
    int MaxVault,
    int HandRefillSize,
    IReadOnlyList<CardView> Clientele,
    IReadOnlyList<CardView> Stockpile,
    int VaultCount,
    IReadOnlyList<CardView> JustVaulted,
    IReadOnlyList<CardView> CampCards,
    IReadOnlyList<StructureView> Structures,
    IReadOnlyList<SiteView> InfluenceSites);
