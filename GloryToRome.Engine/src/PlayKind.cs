/*
 * How a role card is played: single, petition, or palace.
 */
namespace GloryToRome.Engine.Models;

public enum PlayKind
{
    Single,
    Petition,
    Palace,
}
