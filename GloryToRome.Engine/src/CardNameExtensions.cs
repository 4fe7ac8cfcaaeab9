/*
 * Extension methods let a CardName be queried directly for its catalogue entry, deck count,
 * material, role, value or version exclusivity. Each looks the name up through CardCatalogue, so
 * an undefined name throws there.
 */
namespace GloryToRome.Engine.Models;

public static class CardNameExtensions
{
    public static CardData ToCardData(this CardName name) => CardCatalogue.GetCard(name);
    public static int GetDeckCount(this CardName name) => CardCatalogue.GetDeckCount(name);
    public static Material GetMaterial(this CardName name) => CardCatalogue.GetCard(name).Material;
    public static Role GetRole(this CardName name) => CardCatalogue.GetCard(name).Role;
    public static int GetValue(this CardName name) => CardCatalogue.GetCard(name).Value;
    public static bool IsRepublicOnly(this CardName name) => CardCatalogue.GetCard(name).ExclusiveVersion == GameVersion.Republic;
    public static bool IsImperiumOnly(this CardName name) => CardCatalogue.GetCard(name).ExclusiveVersion == GameVersion.Imperium;
    /// <summary>
    /// IsBaseCard, IsRepublicOnly and IsImperiumOnly test one ExclusiveVersion value, so at most
    /// one of them is true.
    /// </summary>
    public static bool IsBaseCard(this CardName name) => CardCatalogue.GetCard(name).ExclusiveVersion == null;
}
