/*
 * Kind of input prompt sent to a client, from menus to acknowledgements.
 */
namespace GloryToRome.Engine.Protocol;

public enum PromptKind
{
    Menu,
    OptionalMenu,
    MultiSelect,
    Confirm,
    Acknowledge,
}
