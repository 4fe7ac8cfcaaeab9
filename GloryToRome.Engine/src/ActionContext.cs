using GloryToRome.Engine.Models;
using GloryToRome.Engine.Protocol;

namespace GloryToRome.Engine.Models;

/// <summary>
/// Carries one player's choices for a single role action into its handler. Every member is
/// init-only, so a context is fixed once built and a new one is needed for each choice.
/// </summary>
public class ActionContext
{
    // Legacy / client-input
    public Card? ChosenCard { get; init; }           // legacy fallback for all roles
    /// <summary>
    /// Null means the client made no build choice; handlers decide their own default.
    /// </summary>
    public BuildMode? BuildMode { get; init; }      // Architect build choice
    public Structure? TargetStructure { get; init; } // Architect completion target

    /// <summary>
    /// Client-selected one card from the current action hand. <see cref="Card"/> identity is
    /// name/kind/glory only, so this must not pick an arbitrary equal-named copy.
    /// When absent, handlers use the role-specific legacy path rather than first-match identity.
    /// </summary>
    public Card? HandClientCard { get; init; }

    // Patron — Catacombs / out-of-town petition siting rules
    public bool IsOutOfTownSite { get; init; }      // true when Site is in another player's Circus Maximus circle

    // Patron — hand hire
    public Card? DockHandCard { get; init; }           // Dock: hire a card from hand below normal cost

    // Patron — special draw sources
    public bool DrawPatronCardFromDeck { get; init; } // Forum: draw a Patron card from the deck

    // Laborer — hand stockpile
    public Card? BasilicaHandCard { get; init; }       // Basilica: stockpile a card from hand

    // Merchant — vault / draw extras
    public bool DrawMerchantCardFromDeck { get; init; } // Forum: draw a Merchant card from the deck

    // Architect — pool material
    public bool UsePoolForArchitectMaterial { get; init; } // use a material from the pool as the site material

    // Craftsman — draw 3 pick 1
    public bool DrawCraftsmanCardFromDeck { get; init; } // Forum Romanum: draw 3, pick best

    // Shrine — single action out of town
    public bool UseOutOfTownSingleAction { get; init; } // take one Patron action per card played this crisis

    // Scriptorium — material completion without Architect
    public bool UseScriptoriumCompletion { get; init; } // complete a structure using a city material

    // Latrine — pre-discard self-funded 3-card play
    public Card? LatrineDiscardCard { get; init; }      // card being self-funded (Latrine pre-discard)

    // Vomitorium — pre-discard all hand cards
    public bool VomitoriumShouldDiscard { get; init; }  // true = discard hand; false = decline

    /// <summary>
    /// Client-chosen player for role actions that need a target.
    /// <para><b>Patron:</b> with the Forum variant (city over all neighbors), who supplies a Patron requirement.
    /// Omitted defaults to the Patron player's left neighbor for backward compatibility &amp; tests.</para>
    /// <para><b>Merchant:</b> whose Laborer(s) to protect from Catapult deposit (victim). Omitted defaults to self for backward compatibility & tests.</para>
    /// </summary>
    public int? TargetPlayerIndex { get; init; }

    /// <summary>
    /// Client-chosen material for a completing Architect card, when hand cards can supply
    /// more than one material class (e.g. a marble statue also serving as a wall site).
    /// Ignored when the card could only yield one material.
    /// </summary>
    public Material? OverrideSiteMaterial { get; init; }

    /// <summary>
    /// The thinker condition's leader may take one <c>leaderRole</c> action only if it is
    /// <b>complementary</b> to the current crisis leader. The server resolves each
    /// candidate against the actual crisis interaction and passes the chosen value:
    /// <list type="bullet">
    /// <item><c>OnLeadOrFollow</c> buildings (Temple, Tomb, Fountain, School, Municipium, Circus Maximus) — each
    /// player may take only one such action per crisis, including this bonus pick.</item>
    /// <item><c>Architect</c> → a never-used-this-crisis action. <c>Laborer</c>, <c>Merchant</c> and
    /// <c>Patron</c> → the remaining never-used action for that role.</item>
    /// </list>
    /// </summary>
    public ThinkerOption? ThinkerBonusOption { get; init; }

    /// <summary>
    /// Callback so a thinker's post-action effects (Aqueduct, Lighthouse, Larder bonus, Tomb cleanup)
    /// still run after the bonus action.
    /// </summary>
    public Action? OnBonusThinkerResolved { get; init; }

    /// <summary>
    /// Immune System: the thinker may complete any number of remaining actions in this crisis,
    /// and choosing at least one also gains the leader's total role glory once.
    /// </summary>
    public bool SkipAllRemaining { get; init; }

    // ── Manual tax resolution (Game.cs pipeline) ─────────────────────────────
    // These carry a player's COMPLETE, player-chosen surrender set into the action
    // handler. They bypass the flat 3-card `UseCards` contract for the Laborer and
    // Patron taxes, which can each be satisfied entirely from a single source so
    // that Thinkers, Catapult, Colosseum etc. are not auto-applied against the
    // player's chosen composition.
    //
    // PATRON: a non-targeted demand names one OR more named cards (Basilica can expand a
    // satisfyingly-named client). Hand and Leech Field may supply multiple needs. Basilica's
    // patronClient expansion by name broadens the pool for acceptance — see
    // docs/specs/laborer-patron-cost-resolution.md.
    //
    // LABORER: a demand is a single N-of-one-material set (e.g. 2 wood, 3 stone, or
    // 4 concrete) — poolPayment is that set.
    //
    // Any player surrendering from their Clientele/Stockpile to satisfy a PATRON
    // demand gets their remaining Clientele taken instead.
    public List<Card>? DemandCards { get; init; } = new();
    /// <summary>
    /// Keyed by player index; each list is the cards that player gives up from clientele. An empty
    /// map means nobody surrenders from clientele.
    /// </summary>
    public Dictionary<int, List<Card>> NeighborSurrenders { get; init; } = new();
    /// <summary>
    /// Keyed by player index like the clientele map, but the cards come from each player's
    /// stockpile.
    /// </summary>
    public Dictionary<int, List<Card>> StockpileSurrenders { get; init; } = new();

    // Domus Aurea — when playing a Laborer card, the player may return their own
    // completed buildings to Ruins to offset a per-demand surrender cost. Map of
    // demand index → the player's own structure to tear down for that demand.
    /// <summary>Domus Aurea: maps demand index → structure to tear down. Omitted when no Domus Aurea.</summary>
    public Dictionary<int, Structure> DomusAureaTeardowns { get; init; } = new();

    /// Colosseum: maps opponent index → a specific card the activating Patron takes
    /// instead of discarding. Omitted when no opponent has a Colosseum or no extras:
    /// the default is a hand card first, then the coretop.
    public Dictionary<int, Card> ColosseumClienteleSeized { get; init; } = new();
    /// Senate: Jacks the Merchant keeps out of their own taxes block. The engine
    /// still takes one card from each neighbor and rejects eligible Jacks not named here.
    public List<Card> SenateClaimedJacks { get; init; } = new();
}
