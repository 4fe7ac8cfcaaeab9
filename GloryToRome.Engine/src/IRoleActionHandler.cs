/*
 * Contract a role action implements: the role it handles, and an Execute that returns Performed or
 * Skipped.
 */
namespace GloryToRome.Engine.Models;

public interface IRoleActionHandler
{
    Role Role { get; }
    ActionResult Execute(GameState game, PlayerState player, ActionContext context);
}
