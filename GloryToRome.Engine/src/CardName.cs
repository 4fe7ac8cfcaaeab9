/*
 * Card names, grouped by role in comments. GetMaterial and GetRole map a name to its material and
 * its role. LegionaryResolver names a complete Wall or Palisade as a target's protection.
 */
namespace GloryToRome.Engine.Models;

public enum CardName
{
    // Laborer
    Bar,
    Insula,
    Latrine,
    Road,
    // Craftsman
    Circus,
    Crane,
    Dock,
    Market,
    Palisade,
    // Legionary
    Academy,
    Archway,
    Atrium,
    Bath,
    Foundry,
    Gate,
    School,
    Shrine,
    // Architect
    Amphitheatre,
    Aqueduct,
    Bridge,
    Senate,
    Storeroom,
    Tower,
    Tribunal,
    Vomitorium,
    Wall,
    // Merchant
    Catacomb,
    DomusAurea,
    CircusMaximus,
    Colosseum,
    Garden,
    Prison,
    Scriptorium,
    Sewer,
    Villa,
    // Patron
    Basilica,
    Forum,
    ForumRomanum,
    Fountain,
    LudusMagna,
    Palace,
    Stairway,
    Statue,
    Temple,
}
