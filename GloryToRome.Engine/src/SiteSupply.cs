/*
 * Builds the fixed site supply for a 2 to 5 player game and hands sites out. For each material,
 * the player count sets the size of the in-town pile and the rest of six go out of town; three
 * players, for example, give 3 in town and 3 out of town. Piles are stacks, so each take returns
 * the most recently created site, which is the highest id left in that pile. The take methods
 * throw on an empty pile, so callers check availability first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GloryToRome.Engine.Models;

// Manages the supply of building sites in Glory to Rome, organised per material into an in-town pile and an out-of-town pile.
// Site ids allocate sequentially from StartingId, in iteration order.
public class SiteSupply
{
    public const int StartingId = 2000;
    private const int SitesPerMaterial = 6;
    private const int MinPlayers = 2;
    private const int MaxPlayers = 5;

    private readonly Dictionary<Material, Stack<Site>> _inTownSites;
    private readonly Dictionary<Material, Stack<Site>> _outOfTownSites;

    public SiteSupply(int playerCount)
    {
        // These bounds keep both pile sizes between 1 and 5, so no stack gets a negative capacity.
        if (playerCount is < MinPlayers or > MaxPlayers)
        {
            throw new ArgumentOutOfRangeException(nameof(playerCount), playerCount,
                $"Player count must be between {MinPlayers} and {MaxPlayers}.");
        }

        _inTownSites = new Dictionary<Material, Stack<Site>>();
        _outOfTownSites = new Dictionary<Material, Stack<Site>>();

        // Ids run on across all piles, in-town before out-of-town within each material. With 2
        // players, the first material gets 2000–2001 in town and 2002–2005 out of town, and the
        // next material starts at 2006.
        var id = StartingId;
        var inTownCount = playerCount;
        var outOfTownCount = SitesPerMaterial - playerCount;

        // Every value of Material gets both piles, so lookups for defined materials never miss.
        foreach (var material in Enum.GetValues<Material>())
        {
            var inTown = new Stack<Site>(inTownCount);
            for (var i = 0; i < inTownCount; i++)
            {
                inTown.Push(Site.Create(id++, material, isOutOfTown: false));
            }

            _inTownSites[material] = inTown;

            var outOfTown = new Stack<Site>(outOfTownCount);
            for (var i = 0; i < outOfTownCount; i++)
            {
                outOfTown.Push(Site.Create(id++, material, isOutOfTown: true));
            }

            _outOfTownSites[material] = outOfTown;
        }
    }

    public bool IsInTownAvailable(Material material) => _inTownSites[material].Count > 0;

    public Site TakeInTownSite(Material material)
    {
        if (!IsInTownAvailable(material))
        {
            throw new InvalidOperationException($"No in-town {material} sites remaining.");
        }

        return _inTownSites[material].Pop();
    }

    public int GetInTownRemaining(Material material) => _inTownSites[material].Count;

    public int GetTotalInTownRemaining() => _inTownSites.Values.Sum(s => s.Count);

    /// <summary>
    /// True only when every material's in-town pile is empty; out-of-town piles play no part.
    /// </summary>
    public bool AreAllInTownSitesExhausted() => GetTotalInTownRemaining() == 0;

    public bool IsOutOfTownAvailable(Material material) => _outOfTownSites[material].Count > 0;

    public Site TakeOutOfTownSite(Material material)
    {
        if (!IsOutOfTownAvailable(material))
        {
            throw new InvalidOperationException($"No out-of-town {material} sites remaining.");
        }

        return _outOfTownSites[material].Pop();
    }

    public int GetOutOfTownRemaining(Material material) => _outOfTownSites[material].Count;

    // True if any tier of this material has supply remaining.
    public bool IsAnySiteAvailable(Material material) =>
        IsInTownAvailable(material) || IsOutOfTownAvailable(material);
}
