/*
 * Outcome a role action handler returns: the action ran, or it was skipped.
 */
namespace GloryToRome.Engine.Models;

public enum ActionResult
{
    Performed,
    Skipped,
}
