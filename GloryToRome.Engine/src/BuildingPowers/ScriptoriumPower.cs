/*
 * Lets any owner use the Marble-card Scriptorium completion, with no further condition.
 */
namespace GloryToRome.Engine.Models.BuildingPowers;

public class ScriptoriumPower : IBuildingPower
{
    public CardName Building => CardName.Scriptorium;

    /// <inheritdoc />
    public bool AllowsScriptoriumCompletion(PlayerState player) => true;
}
