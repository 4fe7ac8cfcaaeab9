using GloryToRome.Engine.Models;

namespace GloryToRome.Tests.Engine;

/// <summary>A game set up by GameSetup, with hands and pool emptied for a test to lay out.</summary>
internal static class Table
{
    private static int _nextId = 5000;

    public static Card C(CardName name) => Card.CreateOrderCard(Interlocked.Increment(ref _nextId), name);

    public static Card Jack() => Card.CreateJack(Interlocked.Increment(ref _nextId));

    public static GameState Game(int players = 2, GameVersion version = GameVersion.Republic, bool powers = true)
    {
        var game = GameSetup.CreateGame(Enumerable.Range(1, players).Select(i => "P" + i).ToArray(), version,
            new Random(7), buildingPowersEnabled: powers);
        game.Pool.Clear();
        game.LeaderIndex = 0;
        foreach (var p in game.Players)
            p.Hand.Clear();
        return game;
    }

    /// <summary>Gives the player a completed structure of that name on a site of its material.</summary>
    public static Structure Build(GameState game, PlayerState player, CardName name)
    {
        var structure = new Structure(C(name), game.Sites.TakeOutOfTownSite(name.GetMaterial()));
        for (var i = 0; i < structure.SiteValue; i++)
            structure.Materials.Add(C(name));
        player.AddInfluenceSite(structure.Site);
        structure.Site = null!;
        player.Structures.Add(structure);
        return structure;
    }
}
