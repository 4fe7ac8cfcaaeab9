/*
 * The six building materials that GetMaterial maps a card name to.
 */
namespace GloryToRome.Engine.Models;

public enum Material
{
    Rubble,
    Wood,
    Brick,
    Concrete,
    Stone,
    Marble,
}
