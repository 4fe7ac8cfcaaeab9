/*
 * The leader's turn decision: think, or lead a role.
 */
namespace GloryToRome.Engine.Models;

public enum LeaderChoice
{
    Think,
    Lead,
}
