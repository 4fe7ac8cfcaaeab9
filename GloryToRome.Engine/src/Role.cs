/*
 * The six roles that GetRole maps a card name to.
 */
namespace GloryToRome.Engine.Models;

public enum Role
{
    Laborer,
    Craftsman,
    Legionary,
    Architect,
    Merchant,
    Patron,
}
