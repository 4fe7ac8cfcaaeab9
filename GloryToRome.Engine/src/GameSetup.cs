using GloryToRome.Engine.Models.BuildingPowers;

namespace GloryToRome.Engine.Models;

/// <summary>
/// Creates initialized game state from a list of player names.
/// </summary>
public static class GameSetup
{
    private const int MinPlayers = 2;
    private const int MaxPlayers = 5;
    private const int RepublicHandSize = 5;   // all drawn from the order deck
    private const int ImperiumOrderCards = 4;
    // Imperium: 4 order cards + 1 Jack = 5 cards total

    /// <summary>
    /// Creates a new game with the specified players and version.
    /// Shuffles decks, determines random starting leader, deals hands.
    /// </summary>
    public static GameState CreateGame(string[] playerNames, GameVersion version,
        Random? random = null, bool buildingPowersEnabled = true)
    {
        if (playerNames.Length < MinPlayers || playerNames.Length > MaxPlayers)
            throw new ArgumentOutOfRangeException(nameof(playerNames), playerNames.Length,
                $"Player count must be between {MinPlayers} and {MaxPlayers}.");

        // Random.Shared is used when none is given; pass a seeded Random to get a repeatable deal
        // and leader draw.
        random ??= Random.Shared;
        var playerCount = playerNames.Length;

        // Build and shuffle decks
        var deck = DeckFactory.CreateShuffledOrderDeck(version, random);
        // The Jack pile is not shuffled and its ids start at 1000, clear of the order deck's ids.
        var jackDeck = DeckFactory.CreateJackDeck(startingId: 1000);

        // Site supply
        var siteSupply = new SiteSupply(playerCount);

        // Create players
        var players = new List<PlayerState>(playerCount);
        for (var i = 0; i < playerCount; i++)
            players.Add(new PlayerState(playerNames[i], i));

        var pool = new List<Card>();

        // Determine starting leader — players draw deck cards until one holds the best card
        var leaderIndex = DetermineStartingLeader(deck, pool, playerCount);

        if (version == GameVersion.Republic)
        {
            // Each player draws a full hand from the order deck
            foreach (var player in players)
                for (var j = 0; j < RepublicHandSize; j++)
                    player.Hand.Add(DrawFromDeck(deck));
        }
        else
        {
            // Imperium: 4 order cards from the deck + 1 Jack per player
            foreach (var player in players)
            {
                for (var j = 0; j < ImperiumOrderCards; j++)
                    player.Hand.Add(DrawFromDeck(deck));
                // Add 1 Jack per player from the Jack pile
                player.Hand.Add(DrawFromJackPile(jackDeck));
            }
        }

        // One Merchant bonus per material
        var merchantBonus = new List<MerchantBonus>();
        // One bonus per Material value, so adding a Material also adds a bonus.
        foreach (var material in Enum.GetValues<Material>())
            merchantBonus.Add(new MerchantBonus(material));

        var game = new GameState(version, players, deck, pool, jackDeck,
                                 siteSupply, merchantBonus, leaderIndex);

        // With buildingPowersEnabled false (a training game) the registry stays empty, so no
        // building power affects the game.
        game.BuildingPowersEnabled = buildingPowersEnabled;
        if (buildingPowersEnabled)
        {
            var reg = game.Powers;
            reg.Register(new ShrinePower());
            reg.Register(new TemplePower());
            reg.Register(new MarketPower());
            reg.Register(new InsulaPower());
            reg.Register(new PrisonPower());
            reg.Register(new StairwayPower());
            reg.Register(new StatuePower());
            reg.Register(new BarPower());
            reg.Register(new AqueductPower());
            reg.Register(new VillaPower());
            reg.Register(new DockPower());
            reg.Register(new BasilicaPower());
            reg.Register(new AtriumPower());
            reg.Register(new ArchwayPower());
            reg.Register(new FountainPower());
            reg.Register(new BathPower());
            reg.Register(new GatePower());
            reg.Register(new AcademyPower());
            reg.Register(new PalacePower());
            reg.Register(new CircusMaximusPower());
            reg.Register(new BridgePower());
            reg.Register(new WallPower());
            reg.Register(new PalisadePower());
            reg.Register(new LudusMagnaPower());
            reg.Register(new StoreroomPower());
            reg.Register(new SchoolPower());
            reg.Register(new AmphitheatrePower());
            reg.Register(new GardenPower());
            reg.Register(new FoundryPower());
            reg.Register(new TowerPower());
            reg.Register(new RoadPower());
            reg.Register(new SewerPower());
            reg.Register(new ScriptoriumPower());
            reg.Register(new LatrinePower());
            reg.Register(new VomitoriumPower());

            // Crane, Tribunal and Domus Aurea are registered only for Republic; Circus, Colosseum
            // and Senate only for Imperium.
            if (version == GameVersion.Republic)
            {
                reg.Register(new CranePower());
                reg.Register(new TribunalPower());
                reg.Register(new DomusAureaPower());
            }
            else
            {
                reg.Register(new CircusPower());
                reg.Register(new ColosseumPower());
                reg.Register(new SenatePower());
            }
        }

        return game;
    }

    /// <summary>
    /// Each player draws a card from the deck. All players whose card name sorts first
    /// (ordinal comparison) keep drawing. Continues until one player holds the unique
    /// best card. That player leads Turn 1.
    /// Drawn cards remain in Pool.
    /// </summary>
    private static int DetermineStartingLeader(
        List<Card> deck, List<Card> pool, int playerCount)
    {
        // Start with all players as candidates
        var currentCluster = Enumerable.Range(0, playerCount).ToList();

        // The loop keeps going while two or more players tie; it throws once the deck runs out,
        // because DrawFromDeck indexes an empty list.
        while (currentCluster.Count > 1)
        {
            // All players in cluster draw from deck
            var cluster = new List<(int PlayerIndex, Card Card)>(currentCluster.Count);
            foreach (var playerIndex in currentCluster)
            {
                var card = DrawFromDeck(deck);
                cluster.Add((playerIndex, card));
                pool.Add(card);
            }

            // Find the best card: the name that sorts first in ordinal order
            string? bestName = null;
            foreach (var (_, card) in cluster)
            {
                // The enum name text is compared, not its numeric value, so renaming a CardName
                // can change who leads.
                var name = card.Name!.Value.ToString();
                // Ordinal comparison gives the same result under every culture.
                if (bestName is null ||
                    string.Compare(name, bestName, StringComparison.Ordinal) < 0)
                    bestName = name;
            }

            // Keep only players who drew the best card
            currentCluster = cluster
                .Where(c => c.Card.Name!.Value.ToString() == bestName)
                .Select(c => c.PlayerIndex)
                .ToList();
        }

        // The loop leaves exactly one candidate, so the first index is the leader.
        return currentCluster[0];
    }

    private static Card DrawFromDeck(List<Card> deck)
    {
        // Cards are drawn from the end of the list; a shuffle deck must treat the last element as
        // the top card.
        var card = deck[^1];
        deck.RemoveAt(deck.Count - 1);
        return card;
    }

    private static Card DrawFromJackPile(List<Card> jackPile)
    {
        var card = jackPile[^1];
        jackPile.RemoveAt(jackPile.Count - 1);
        return card;
    }
}
