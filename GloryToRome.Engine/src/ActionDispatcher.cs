/*
 * Maps each role to one handler created once in the constructor, and runs a requested role action
 * by calling the game's building-power before-hook, then the handler, then the after-hook with the
 * handler's result.
 */
using GloryToRome.Engine.Models;
using GloryToRome.Engine.Models.Actions;

namespace GloryToRome.Engine.Models;

// ─── Dispatcher ───────────────────────────────────────────────────────────────

public class ActionDispatcher
{
    private readonly Dictionary<Role, IRoleActionHandler> _handlers;

    public ActionDispatcher()
    {
        _handlers = new Dictionary<Role, IRoleActionHandler>
        {
            { Role.Patron,     new PatronAction()     },
            { Role.Laborer,    new LaborerAction()    },
            { Role.Legionary,  new LegionaryAction()  },
            { Role.Craftsman,  new CraftsmanAction()  },
            { Role.Architect,  new ArchitectAction()  },
            { Role.Merchant,   new MerchantAction()   },
        };
    }

    public ActionResult Dispatch(Role role, GameState game, PlayerState player, ActionContext context)
    {
        // A role with no entry throws before any hook runs, so no power sees a before-hook for an
        // action that never executes.
        if (!_handlers.TryGetValue(role, out var handler))
            throw new ArgumentOutOfRangeException(nameof(role), role, "No handler registered for role.");

        // Apply pre-action effects generically
        game.Powers.OnBeforeAction(game, player, role);

        // Execute role-specific action
        var result = handler.Execute(game, player, context);

        // Apply post-action effects generically
        game.Powers.OnAfterAction(game, player, role, result);

        return result;
    }
}
