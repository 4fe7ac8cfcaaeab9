/*
 * Turns game values into unstyled text labels, mostly by calling ToString on enum values; Bold and
 * Jack hand back their input unchanged.
 */
namespace GloryToRome.Engine.Models;

/// <summary>
/// Default <see cref="ILabelFormatter"/>: labels are plain, unstyled text.
/// </summary>
public sealed class PlainLabelFormatter : ILabelFormatter
{
    public string Card(CardName name) => name.ToString();
    /// <summary>
    /// A Jack card always gets the fixed label "Jack"; any other card is labelled by the value
    /// inside its Name.
    /// </summary>
    public string Card(Card card) => card.IsJack ? "Jack" : card.Name.Value.ToString();
    public string Material(Material material) => material.ToString();
    public string Role(Role role) => role.ToString();
    public string Structure(Structure structure) => structure.Name.ToString();
    public string PowerName(CardName building) => building.ToString();
    /// <summary>
    /// Wraps the building name in square brackets, so a building named X becomes "[X]".
    /// </summary>
    public string PowerTag(CardName building) => $"[{building}]";
    public string Times => "x";
    public string Bold(string text) => text;
    public string Jack(string text) => text;
}
