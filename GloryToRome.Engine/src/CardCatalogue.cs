/*
 * Builds a fixed, read-only table of every order card once, when the type is first touched. The
 * static constructor turns the card definitions and per-card deck counts into frozen lookups,
 * derives the base and version-exclusive name sets from each card's ExclusiveVersion, and sums the
 * counts. It then checks the whole table, last because the checks read every derived property. Any
 * mismatch throws out of the static constructor, which surfaces as a TypeInitializationException
 * on first use and leaves the type unusable afterwards. The lookup helpers at the bottom index the
 * frozen tables directly.
 */
using System.Collections.Frozen;

namespace GloryToRome.Engine.Models;

public static class CardCatalogue
{
    /// <summary>
    /// Cards whose ExclusiveVersion is null, which belong to both game versions; ValidateCatalogue
    /// requires exactly 36.
    /// </summary>
    public static FrozenSet<CardName> BaseCards { get; }
    /// <summary>
    /// Cards marked exclusive to the Republic version; ValidateCatalogue requires exactly Crane,
    /// Tribunal, DomusAurea and ForumRomanum.
    /// </summary>
    public static FrozenSet<CardName> RepublicOnlyCards { get; }
    /// <summary>
    /// Cards marked exclusive to the Imperium version; ValidateCatalogue requires exactly Circus,
    /// Colosseum, Forum and Senate.
    /// </summary>
    public static FrozenSet<CardName> ImperiumOnlyCards { get; }
    /// <summary>
    /// Every card definition keyed by its Name; a name yielded twice by CreateCardData makes
    /// ToFrozenDictionary throw an ArgumentException during type initialization.
    /// </summary>
    public static FrozenDictionary<CardName, CardData> Cards { get; }
    /// <summary>
    /// Copies of each card in the full deck, covering the exclusive cards of both versions as well
    /// as the base cards.
    /// </summary>
    public static FrozenDictionary<CardName, int> DeckCounts { get; }
    /// <summary>
    /// Sum over DeckCounts, so it counts both versions' exclusive cards together rather than the
    /// deck of a single version.
    /// </summary>
    public static int TotalDeckSize { get; }

    /// <summary>
    /// Assignment order matters: the three name sets and TotalDeckSize are derived from Cards and
    /// DeckCounts, so those two are built first.
    /// </summary>
    static CardCatalogue()
    {
        // The key selector reads each card's own Name, so a dictionary key and the CardData.Name
        // stored under it always agree.
        Cards = CreateCardData().ToFrozenDictionary(c => c.Name);
        // The parameterless overload copies the key/value pairs of the temporary Dictionary built
        // by CreateDeckCounts.
        DeckCounts = CreateDeckCounts().ToFrozenDictionary();

        // The three sets split Cards by ExclusiveVersion; a card carrying any version other than
        // null, Republic or Imperium would land in none of them, and the 36 + 4 + 4 = 44 count
        // checks would then fail.
        BaseCards = Cards.Values
            .Where(c => c.ExclusiveVersion == null)
            .Select(c => c.Name)
            .ToFrozenSet();

        RepublicOnlyCards = Cards.Values
            .Where(c => c.ExclusiveVersion == GameVersion.Republic)
            .Select(c => c.Name)
            .ToFrozenSet();

        ImperiumOnlyCards = Cards.Values
            .Where(c => c.ExclusiveVersion == GameVersion.Imperium)
            .Select(c => c.Name)
            .ToFrozenSet();

        // Enumerable.Sum over int is checked, so an overflowing total throws OverflowException
        // rather than wrapping.
        TotalDeckSize = DeckCounts.Values.Sum();

        // Runs last because it reads every property assigned above; an exception here escapes the
        // static constructor.
        ValidateCatalogue();
    }

    /// <summary>
    /// Yields the 44 definitions grouped by material, each material tied to one role and one value:
    /// Rubble/Laborer and Wood/Craftsman at 1, Brick/Legionary and Concrete/Architect at 2,
    /// Stone/Merchant and Marble/Patron at 3. Yield order does not matter because the results are
    /// keyed by name, and the FunctionDescription strings are display text that nothing here
    /// interprets.
    /// </summary>
    private static IEnumerable<CardData> CreateCardData()
    {
        yield return new CardData
        {
            Name = CardName.Bar,
            Material = Material.Rubble,
            Role = Role.Laborer,
            Value = 1,
            FunctionDescription = "When performing PATRON action, you may take one additional client from the deck."
        };
        yield return new CardData
        {
            Name = CardName.Insula,
            Material = Material.Rubble,
            Role = Role.Laborer,
            Value = 1,
            FunctionDescription = "Maximum clientele size +2"
        };
        yield return new CardData
        {
            Name = CardName.Latrine,
            Material = Material.Rubble,
            Role = Role.Laborer,
            Value = 1,
            FunctionDescription = "Before performing THINKER action, you may discard one card to pool."
        };
        yield return new CardData
        {
            Name = CardName.Road,
            Material = Material.Rubble,
            Role = Role.Laborer,
            Value = 1,
            FunctionDescription = "You may use any material towards the completion of STONE structures."
        };
        // Setting ExclusiveVersion moves a card out of BaseCards into the matching exclusive set;
        // the expected exclusives are also listed by name in ValidateCatalogue, so both places
        // must change together.
        yield return new CardData
        {
            Name = CardName.Circus,
            Material = Material.Wood,
            Role = Role.Craftsman,
            Value = 1,
            FunctionDescription = "You may play two cards of the same role as a JACK.",
            ExclusiveVersion = GameVersion.Imperium
        };
        // Republic-only; adding or removing such a card changes both the Republic count check and
        // the membership check in ValidateCatalogue.
        yield return new CardData
        {
            Name = CardName.Crane,
            Material = Material.Wood,
            Role = Role.Craftsman,
            Value = 1,
            FunctionDescription = "You may use any card to lead or follow ARCHITECT.",
            ExclusiveVersion = GameVersion.Republic
        };
        yield return new CardData
        {
            Name = CardName.Dock,
            Material = Material.Wood,
            Role = Role.Craftsman,
            Value = 1,
            FunctionDescription = "When performing LABORER action, you may take one additional material from your hand."
        };
        yield return new CardData
        {
            Name = CardName.Market,
            Material = Material.Wood,
            Role = Role.Craftsman,
            Value = 1,
            FunctionDescription = "Maximum vault size +2"
        };
        yield return new CardData
        {
            Name = CardName.Palisade,
            Material = Material.Wood,
            Role = Role.Craftsman,
            Value = 1,
            FunctionDescription = "Immune to LEGIONARY"
        };
        yield return new CardData
        {
            Name = CardName.Academy,
            Material = Material.Brick,
            Role = Role.Legionary,
            Value = 2,
            FunctionDescription = "You may perform one THINKER action any turn during which you performed at least one CRAFTSMAN action."
        };
        yield return new CardData
        {
            Name = CardName.Archway,
            Material = Material.Brick,
            Role = Role.Legionary,
            Value = 2,
            FunctionDescription = "When performing ARCHITECT action, you may take a material from the pool instead of from your stockpile."
        };
        yield return new CardData
        {
            Name = CardName.Atrium,
            Material = Material.Brick,
            Role = Role.Legionary,
            Value = 2,
            FunctionDescription = "When performing MERCHANT action, you may take a card from the deck instead of your stockpile. (Don't look at it.)"
        };
        yield return new CardData
        {
            Name = CardName.Bath,
            Material = Material.Brick,
            Role = Role.Legionary,
            Value = 2,
            FunctionDescription = "When performing PATRON action, each client you hire may perform its action once as it enters your clientele."
        };
        yield return new CardData
        {
            Name = CardName.Foundry,
            Material = Material.Brick,
            Role = Role.Legionary,
            Value = 2,
            FunctionDescription = "Upon completion, you may perform one LABORER action for each influence."
        };
        yield return new CardData
        {
            Name = CardName.Gate,
            Material = Material.Brick,
            Role = Role.Legionary,
            Value = 2,
            FunctionDescription = "Marble structures provide their functions as soon as you lay their foundations."
        };
        yield return new CardData
        {
            Name = CardName.School,
            Material = Material.Brick,
            Role = Role.Legionary,
            Value = 2,
            FunctionDescription = "Upon completion you may perform one THINKER action for each influence."
        };
        yield return new CardData
        {
            Name = CardName.Shrine,
            Material = Material.Brick,
            Role = Role.Legionary,
            Value = 2,
            FunctionDescription = "Hand refill size +2"
        };
        yield return new CardData
        {
            Name = CardName.Amphitheatre,
            Material = Material.Concrete,
            Role = Role.Architect,
            Value = 2,
            FunctionDescription = "Upon completion, you may perform one CRAFTSMAN action for each influence."
        };
        yield return new CardData
        {
            Name = CardName.Aqueduct,
            Material = Material.Concrete,
            Role = Role.Architect,
            Value = 2,
            FunctionDescription = "When performing PATRON action, you may take one additional client from your hand. Maximum clientele size x2"
        };
        yield return new CardData
        {
            Name = CardName.Bridge,
            Material = Material.Concrete,
            Role = Role.Architect,
            Value = 2,
            FunctionDescription = "When performing LEGIONARY action, you may demand materials from all players. You may additionally take one material from each opponent's stockpile. Ignore Palisades."
        };
        // Imperium-only, alongside Circus, Colosseum and Forum.
        yield return new CardData
        {
            Name = CardName.Senate,
            Material = Material.Concrete,
            Role = Role.Architect,
            Value = 2,
            FunctionDescription = "At the end of each turn, you may take into your hand any JACKS played by opponents.",
            ExclusiveVersion = GameVersion.Imperium
        };
        yield return new CardData
        {
            Name = CardName.Storeroom,
            Material = Material.Concrete,
            Role = Role.Architect,
            Value = 2,
            FunctionDescription = "Each client in your clientele also counts as a LABORER"
        };
        yield return new CardData
        {
            Name = CardName.Tower,
            Material = Material.Concrete,
            Role = Role.Architect,
            Value = 2,
            FunctionDescription = "You may use RUBBLE in any structure. You may lay foundations onto out of town sites at no extra cost."
        };
        // Republic-only, alongside Crane, DomusAurea and ForumRomanum.
        yield return new CardData
        {
            Name = CardName.Tribunal,
            Material = Material.Concrete,
            Role = Role.Architect,
            Value = 2,
            FunctionDescription = "After performing THINKER action, you draw a JACK.",
            ExclusiveVersion = GameVersion.Republic
        };
        yield return new CardData
        {
            Name = CardName.Vomitorium,
            Material = Material.Concrete,
            Role = Role.Architect,
            Value = 2,
            FunctionDescription = "Before performing THINKER action, you may discard all your cards to the pool."
        };
        // The stockpile bonus in this text is what BuildingVpScorer's WallBonus computes,
        // stockpile count divided by two and rounded down; the two must be kept in step by hand.
        yield return new CardData
        {
            Name = CardName.Wall,
            Material = Material.Concrete,
            Role = Role.Architect,
            Value = 2,
            FunctionDescription = "Immune to LEGIONARY. +1 VP for every two materials in your stockpile."
        };
        yield return new CardData
        {
            Name = CardName.Catacomb,
            Material = Material.Stone,
            Role = Role.Merchant,
            Value = 3,
            FunctionDescription = "Upon completion, the game ends immediately. Score as usual."
        };
        // Republic-only; ValidateCatalogue checks this exclusivity by name.
        yield return new CardData
        {
            Name = CardName.DomusAurea,
            Material = Material.Stone,
            Role = Role.Merchant,
            Value = 3,
            FunctionDescription = "When performing LEGIONARY action, you may additionally tear down one matching incomplete building with no material of each victim. Place foundation in your stockpile and site in your influence.",
            ExclusiveVersion = GameVersion.Republic
        };
        yield return new CardData
        {
            Name = CardName.CircusMaximus,
            Material = Material.Stone,
            Role = Role.Merchant,
            Value = 3,
            FunctionDescription = "Each of your clients may perform its action twice when you lead or follow its role."
        };
        // Imperium-only; ValidateCatalogue checks this exclusivity by name.
        yield return new CardData
        {
            Name = CardName.Colosseum,
            Material = Material.Stone,
            Role = Role.Merchant,
            Value = 3,
            FunctionDescription = "When performing LEGIONARY action, you may additionally take one matching client from each opponent and place it in your vault.",
            ExclusiveVersion = GameVersion.Imperium
        };
        yield return new CardData
        {
            Name = CardName.Garden,
            Material = Material.Stone,
            Role = Role.Merchant,
            Value = 3,
            FunctionDescription = "Upon completion, you may perform one PATRON action for each influence."
        };
        yield return new CardData
        {
            Name = CardName.Prison,
            Material = Material.Stone,
            Role = Role.Merchant,
            Value = 3,
            FunctionDescription = "Upon completion, you may exchange the prison's site (and this influence) for an opponent's completed structure."
        };
        yield return new CardData
        {
            Name = CardName.Scriptorium,
            Material = Material.Stone,
            Role = Role.Merchant,
            Value = 3,
            FunctionDescription = "You may complete any structure by adding one MARBLE material to it, no matter its stated cost."
        };
        yield return new CardData
        {
            Name = CardName.Sewer,
            Material = Material.Stone,
            Role = Role.Merchant,
            Value = 3,
            FunctionDescription = "You may place order cards you used to lead or follow into your stockpile at the end of your turn."
        };
        yield return new CardData
        {
            Name = CardName.Villa,
            Material = Material.Stone,
            Role = Role.Merchant,
            Value = 3,
            FunctionDescription = "If you use ARCHITECT to put a material into the construction of the villa, it is completed immediately."
        };
        yield return new CardData
        {
            Name = CardName.Basilica,
            Material = Material.Marble,
            Role = Role.Patron,
            Value = 3,
            FunctionDescription = "When performing MERCHANT action, you may move one additional card from your hand to your vault."
        };
        // Imperium-only counterpart of the Republic-only ForumRomanum, so GetCardsForVersion
        // returns just one of the two for a given version.
        yield return new CardData
        {
            Name = CardName.Forum,
            Material = Material.Marble,
            Role = Role.Patron,
            Value = 3,
            FunctionDescription = "You win immediately whenever you have a client of each type in your clientele.",
            ExclusiveVersion = GameVersion.Imperium
        };
        yield return new CardData
        {
            Name = CardName.ForumRomanum,
            Material = Material.Marble,
            Role = Role.Patron,
            Value = 3,
            FunctionDescription = "You win immediately whenever you have a client of each role in your clientele and one material of each type in your stockpile.",
            ExclusiveVersion = GameVersion.Republic
        };
        yield return new CardData
        {
            Name = CardName.Fountain,
            Material = Material.Marble,
            Role = Role.Patron,
            Value = 3,
            FunctionDescription = "You may perform CRAFTSMAN actions with cards from the deck instead of from your hand. You may also keep the card and skip the action."
        };
        yield return new CardData
        {
            Name = CardName.LudusMagna,
            Material = Material.Marble,
            Role = Role.Patron,
            Value = 3,
            FunctionDescription = "Each MERCHANT client in your clientele counts as any role."
        };
        yield return new CardData
        {
            Name = CardName.Palace,
            Material = Material.Marble,
            Role = Role.Patron,
            Value = 3,
            FunctionDescription = "You may play multiple cards of the same role to perform additional actions."
        };
        yield return new CardData
        {
            Name = CardName.Stairway,
            Material = Material.Marble,
            Role = Role.Patron,
            Value = 3,
            FunctionDescription = "When performing ARCHITECT action, you may additionally add a material to an opponent's completed structure to make its function available to all players."
        };
        // The +3 in this text is the fixed value StatueBonus returns in BuildingVpScorer; nothing
        // links the two, so a change to one must be mirrored in the other.
        yield return new CardData
        {
            Name = CardName.Statue,
            Material = Material.Marble,
            Role = Role.Patron,
            Value = 3,
            FunctionDescription = "+3 VP You may place the statue on any site."
        };
        yield return new CardData
        {
            Name = CardName.Temple,
            Material = Material.Marble,
            Role = Role.Patron,
            Value = 3,
            FunctionDescription = "Hand refill size +4"
        };
    }

    /// <summary>
    /// Rubble and Wood cards get 6 copies each, every other card 3. An indexer-style initializer
    /// overwrites a repeated key instead of throwing, so a duplicated entry silently keeps its last
    /// count and is caught only if it changes the total or leaves another name without a count.
    /// </summary>
    private static Dictionary<CardName, int> CreateDeckCounts() => new()
    {
        [CardName.Bar] = 6,
        [CardName.Insula] = 6,
        [CardName.Latrine] = 6,
        [CardName.Road] = 6,
        [CardName.Circus] = 6,
        [CardName.Crane] = 6,
        [CardName.Dock] = 6,
        [CardName.Market] = 6,
        [CardName.Palisade] = 6,
        [CardName.Academy] = 3,
        [CardName.Archway] = 3,
        [CardName.Atrium] = 3,
        [CardName.Bath] = 3,
        [CardName.Foundry] = 3,
        [CardName.Gate] = 3,
        [CardName.School] = 3,
        [CardName.Shrine] = 3,
        [CardName.Amphitheatre] = 3,
        [CardName.Aqueduct] = 3,
        [CardName.Bridge] = 3,
        [CardName.Senate] = 3,
        [CardName.Storeroom] = 3,
        [CardName.Tower] = 3,
        [CardName.Tribunal] = 3,
        [CardName.Vomitorium] = 3,
        [CardName.Wall] = 3,
        [CardName.Catacomb] = 3,
        [CardName.DomusAurea] = 3,
        [CardName.CircusMaximus] = 3,
        [CardName.Colosseum] = 3,
        [CardName.Garden] = 3,
        [CardName.Prison] = 3,
        [CardName.Scriptorium] = 3,
        [CardName.Sewer] = 3,
        [CardName.Villa] = 3,
        [CardName.Basilica] = 3,
        [CardName.Forum] = 3,
        [CardName.ForumRomanum] = 3,
        [CardName.Fountain] = 3,
        [CardName.LudusMagna] = 3,
        [CardName.Palace] = 3,
        [CardName.Stairway] = 3,
        [CardName.Statue] = 3,
        [CardName.Temple] = 3
    };

    /// <summary>
    /// Checks run in a fixed order, and the first failure throws InvalidOperationException:
    /// per-name presence and CardData.Validate first, then the totals, then the exact membership of
    /// both exclusive sets.
    /// </summary>
    private static void ValidateCatalogue()
    {
        // Looping over the enum rather than over Cards catches a CardName member added without a
        // definition or a deck count.
        foreach (var name in Enum.GetValues<CardName>())
        {
            if (!Cards.ContainsKey(name))
            {
                // The message names the CardName member, so the failing entry shows in the
                // TypeInitializationException's inner exception.
                throw new InvalidOperationException($"Card {name} missing from catalogue");
            }

            if (!DeckCounts.ContainsKey(name))
            {
                throw new InvalidOperationException($"Card {name} missing deck count");
            }

            // Per-card checks live in CardData.Validate; whatever it throws also propagates out of
            // the static constructor.
            Cards[name].Validate();
        }

        // With every enum member already confirmed present, this also fails as soon as the enum
        // grows past 44 members.
        if (Cards.Count != 44)
        {
            throw new InvalidOperationException($"Expected 44 unique cards, found {Cards.Count}");
        }

        // 9 cards at 6 copies plus 35 at 3 gives 54 + 105 = 159; a changed count anywhere in
        // CreateDeckCounts breaks this.
        if (TotalDeckSize != 159)
        {
            throw new InvalidOperationException($"Expected 159 total Order cards, found {TotalDeckSize}");
        }

        if (BaseCards.Count != 36)
        {
            throw new InvalidOperationException($"Expected 36 base cards, found {BaseCards.Count}");
        }

        if (RepublicOnlyCards.Count != 4)
        {
            throw new InvalidOperationException($"Expected 4 Republic-only cards, found {RepublicOnlyCards.Count}");
        }

        if (ImperiumOnlyCards.Count != 4)
        {
            throw new InvalidOperationException($"Expected 4 Imperium-only cards, found {ImperiumOnlyCards.Count}");
        }

        // Counts alone would accept a swap, such as marking Crane Imperium and Circus Republic, so
        // exact membership is compared as well.
        var expectedImperiumExclusives = new[]
        {
            CardName.Circus,
            CardName.Colosseum,
            CardName.Forum,
            CardName.Senate
        };

        // SetEquals ignores order, so the expected arrays may list names in any order.
        if (!ImperiumOnlyCards.SetEquals(expectedImperiumExclusives))
        {
            throw new InvalidOperationException("Imperium only cards do not match expected set");
        }

        var expectedRepublicExclusives = new[]
        {
            CardName.Crane,
            CardName.Tribunal,
            CardName.DomusAurea,
            CardName.ForumRomanum
        };

        if (!RepublicOnlyCards.SetEquals(expectedRepublicExclusives))
        {
            throw new InvalidOperationException("Republic only cards do not match expected set");
        }
    }

    /// <summary>
    /// Indexes the frozen table directly; an undefined CardName value, the only kind validation
    /// cannot cover, throws KeyNotFoundException.
    /// </summary>
    public static CardData GetCard(CardName name) => Cards[name];

    /// <summary>
    /// Same lookup against DeckCounts, reporting the count even for a card excluded from the
    /// version being played.
    /// </summary>
    public static int GetDeckCount(CardName name) => DeckCounts[name];

    /// <summary>
    /// Returns base cards plus the given version's exclusives, e.g. 36 + 4 = 40 definitions for
    /// Republic; a version outside the two exclusive ones yields only the 36 base cards. The query
    /// is lazy, reruns on each enumeration, and returns one entry per card, not per copy.
    /// </summary>
    public static IEnumerable<CardData> GetCardsForVersion(GameVersion version) =>
        Cards.Values.Where(c => c.ExclusiveVersion == null || c.ExclusiveVersion == version);
}
