using System.Collections.Generic;

namespace GloryToRome.Engine.Models;

// Tracks a foundation card's accumulated materials toward completion in Glory to Rome.
//
// A structure is identified by its foundation card's name.
public class Structure
{
    public Card Foundation { get; }

    public List<Card> Materials { get; } = [];

    public Material SiteMaterial { get; }

    public int SiteValue { get; }

    public Site Site { get; set; }

    // Takes the site's material and value as the structure's material and the number of materials needed.
    public Structure(Card foundation, Site site)
    {
        // The site's material and value are copied at construction, so later replacing Site does
        // not change them.
        Foundation = foundation;
        Site = site;
        SiteMaterial = site.Material;
        SiteValue = site.Value;
    }

    /// <summary>
    /// Complete once materials reach the site's value, e.g. 3 for a value-3 site, or when forced
    /// regardless of materials.
    /// </summary>
    public bool IsComplete => Materials.Count >= SiteValue || ForceCompleted;

    // Defer to the foundation card's name.
    public CardName Name => Foundation.Name!.Value;

    public string? AcquisitionNote { get; set; }

    public bool ForceCompleted { get; set; }
}
