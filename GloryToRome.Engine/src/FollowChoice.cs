/*
 * A non-leader's answer to a led role: think instead, or follow it.
 */
namespace GloryToRome.Engine.Models;

public enum FollowChoice
{
    Think,
    Follow,
}
