/*
 * Turns engine log events into one-line, colour-marked text for the client. Format wraps
 * FormatBody with a turn prefix, and FormatBody pattern-matches each event type, building most
 * lines inline and handing thinker, legionary demand and structure completion events to private
 * helpers. Actions granted by a building carry that building's tag after the text. Switch arms are
 * tried in order, so the guarded MaterialAddedEvent arm catches the ordinary case before the
 * Scriptorium one, and any event type without an arm throws InvalidOperationException.
 */
using GloryToRome.Engine.Models;

namespace GloryToRome.Console;

/// <summary>
/// A human-readable rendering of a game-log entry (the engine's
/// <see cref="LogEvent"/>), used by the client to explain players' actions.
/// </summary>
public static class LogEventFormatter
{
    /// <summary>Full entry, prefixed with the turn number.</summary>
    public static string Format(LogEvent evt) => $"[Turn {evt.Turn}] {FormatBody(evt)}";

    /// <summary>Body only, without the turn prefix.</summary>
    public static string FormatBody(LogEvent evt) => evt switch
    {
        LeadEvent e => $"{ConsoleColour.Bold(e.PlayerName)} leads {ConsoleColour.ForRole(e.Role, e.Role.ToString())}",
        FollowEvent e => $"{ConsoleColour.Bold(e.PlayerName)} follows {ConsoleColour.ForRole(e.Role, e.Role.ToString())}",
        ThinkerEvent e => FormatThinker(e),
        LegionaryDemandEvent e => FormatLegionaryDemand(e),
        GameOverEvent e => $"Game over: {ConsoleColour.Bold($"{e.Reason}")}",
        ClientHiredEvent e => $"{ConsoleColour.Bold(e.PlayerName)} hires {ConsoleColour.ForRole(e.ClientRole, e.ClientRole.ToString())}({ConsoleColour.ForCard(e.Card)}) as client",
        ClientHiredFromHandEvent e => $"{ConsoleColour.Bold(e.PlayerName)} hires {ConsoleColour.ForRole(e.ClientRole, e.ClientRole.ToString())}({ConsoleColour.ForCard(e.Card)}) from Hand as client {ConsoleColour.BuildingTag(CardName.Aqueduct)}",
        ClientHiredFromDeckEvent e => $"{ConsoleColour.Bold(e.PlayerName)} hires client from Deck {ConsoleColour.BuildingTag(CardName.Bar)}",
        BarHireForgoneEvent e => $"{ConsoleColour.Bold(e.PlayerName)} forgoes Bar deck hire - clientele is full",
        MaterialGatheredEvent e => $"{ConsoleColour.Bold(e.PlayerName)} takes {ConsoleColour.ForMaterial(e.Material, e.Material.ToString())} ({ConsoleColour.ForCard(e.Card)}) from Pool → Stockpile",
        MaterialGatheredFromHandEvent e => $"{ConsoleColour.Bold(e.PlayerName)} takes {ConsoleColour.ForMaterial(e.Material, e.Material.ToString())}({ConsoleColour.ForCard(e.Card)}) from hand → Stockpile {ConsoleColour.BuildingTag(CardName.Dock)}",
        MaterialSoldEvent e => $"{ConsoleColour.Bold(e.PlayerName)} sells {ConsoleColour.ForMaterial(e.Material, e.Material.ToString())} → Vault",
        VaultedFromDeckEvent e => $"{ConsoleColour.Bold(e.PlayerName)} vaults from Deck → Vault {ConsoleColour.BuildingTag(CardName.Atrium)}",
        VaultedFromHandEvent e => $"{ConsoleColour.Bold(e.PlayerName)} vaults {ConsoleColour.ForMaterial(e.Material, e.Material.ToString())} from Hand → Vault {ConsoleColour.BuildingTag(CardName.Basilica)}",
        FoundationLaidEvent e => $"{ConsoleColour.Bold(e.PlayerName)} lays Foundation: {ConsoleColour.ForCard(e.Building)} on {ConsoleColour.ForMaterial(e.SiteMaterial, e.SiteMaterial.ToString())} site",
        OutOfTownFoundationLaidEvent e => e.SingleAction ? $"{ConsoleColour.Bold(e.PlayerName)} lays out-of-town Foundation: {ConsoleColour.ForCard(e.Building)} {ConsoleColour.BuildingTag(CardName.Tower)}" :$"{ConsoleColour.Bold(e.PlayerName)} lays out-of-town Foundation: {ConsoleColour.ForCard(e.Building)} (2 actions)",
        MaterialAddedEvent e when !e.ViaScriptorium => $"{ConsoleColour.Bold(e.PlayerName)} adds {ConsoleColour.ForMaterial(e.Material, e.Material.ToString())}({ConsoleColour.ForCard(e.MaterialCard)}) to {ConsoleColour.ForCard(e.Structure)}",
        MaterialAddedEvent e => $"{ConsoleColour.Bold(e.PlayerName)} adds {ConsoleColour.ForMaterial(e.Material, e.Material.ToString())} ({ConsoleColour.ForCard(e.MaterialCard)}) to {ConsoleColour.ForCard(e.Structure)} {ConsoleColour.BuildingTag(CardName.Scriptorium)}",
        StructureCompletedEvent e => FormatStructureCompleted(e),
        _ => throw new InvalidOperationException($"Unhandled log event type {evt.GetType().Name}.")
    };

    /// <summary>
    /// Builds one line from two flags: IsAcademy swaps the verb, TookJack chooses between the jack
    /// text and the draw count.
    /// </summary>
    private static string FormatThinker(ThinkerEvent e)
    {
        var actor = e.IsAcademy ? "Academy Thinker" : "thinks";
        if (!e.TookJack)
            return $"{ConsoleColour.Bold(e.PlayerName)} {actor} (draws {e.CardsDrawn} card{(e.CardsDrawn == 1 ? "" : "s")})";
        return $"{ConsoleColour.Bold(e.PlayerName)} {actor} (takes {ConsoleColour.Jack("Jack")})";
    }

    private static string FormatStructureCompleted(StructureCompletedEvent e)
    {
        // Card metadata supplies the building's function text for the completed structure.
        var meta = e.Structure.ToCardData();
        // Null or empty function text leaves only the influence part, e.g. "+2 Influence";
        // otherwise the function follows it after a comma.
        var func = string.IsNullOrEmpty(meta.FunctionDescription) ? $"+{e.InfluenceGain} Influence" : $"+{e.InfluenceGain} Influence, {meta.FunctionDescription}";
        return $"{ConsoleColour.Bold(e.PlayerName)} completes {ConsoleColour.ForCard(e.Structure)} ({func})";
    }

    /// <summary>
    /// Produces the attacker's demanded materials, then a dash and every pool and neighbour outcome
    /// joined by commas.
    /// </summary>
    private static string FormatLegionaryDemand(LegionaryDemandEvent e)
    {
        // Repeated demands collapse into one entry with a count, e.g. Brick, Brick, Stone becomes
        // "Brick ×2, Stone"; GroupBy keeps the order in which each material first appears.
        var taken = string.Join(", ", e.Resolution.Demands
            .GroupBy(m => m)
            .Select(g => g.Count() <= 1 ? ConsoleColour.ForMaterial(g.Key, g.Key.ToString()) : $"{ConsoleColour.ForMaterial(g.Key, g.Key.ToString())} ×{g.Count()}"));
        var results = new List<string>();
        // Each pool result adds either what was taken or that the material was missing.
        foreach (var p in e.Resolution.PoolResults)
            results.Add(p.Taken ? "takes " + ConsoleColour.ForMaterial(p.Material, p.Material.ToString()) + " from Pool" : "no " + ConsoleColour.ForMaterial(p.Material, p.Material.ToString()) + " in Pool.");
        foreach (var n in e.Resolution.NeighborResults)
        {
            // Protection is checked first, so a protected neighbour reports "protected" whatever
            // the surrender lists hold; a neighbour with both lists empty gets "Glory to Rome!".
            if (n.Protected)
                results.Add(ConsoleColour.Bold(n.PlayerName) + ": protected");
            else if (n.HandSurrendered.Count == 0 && n.StockpileSurrendered.Count == 0)
                results.Add(ConsoleColour.Bold(n.PlayerName) + ": Glory to Rome!");
            else
            {
                // Hand cards come before stockpile cards and are not grouped, so a material
                // surrendered twice is listed twice.
                var types = n.HandSurrendered.Concat(n.StockpileSurrendered).Select(m => ConsoleColour.ForMaterial(m, m.ToString()));
                results.Add(ConsoleColour.Bold(n.PlayerName) + " surrenders " + string.Join(", ", types));
            }
        }
        // With no pool or neighbour results the dash is dropped and the line ends after the
        // demanded materials.
        var resTxt = results.Count > 0 ? " — " + string.Join(", ", results) : "";
        return ConsoleColour.Bold(e.AttackerName) + " demands " + taken + resTxt;
    }
}
