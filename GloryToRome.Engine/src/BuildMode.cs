/*
 * How a Craftsman action uses its card: start a structure, or add material to one.
 */
namespace GloryToRome.Engine.Models;

public enum BuildMode
{
    LayFoundation,
    AddMaterial,
}
