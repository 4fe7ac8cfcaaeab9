/*
 * Turns cards, materials, roles, structures and building powers into display strings, and applies
 * bold or Jack styling to text.
 */
namespace GloryToRome.Engine.Models;

public interface ILabelFormatter
{
    string Card(CardName name);
    string Card(Card card);
    string Material(Material material);
    string Role(Role role);
    string Structure(Structure structure);
    string PowerName(CardName building);
    string PowerTag(CardName building);
    string Bold(string text);
    string Jack(string text);
    string Times { get; }
}
