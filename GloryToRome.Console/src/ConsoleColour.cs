using System.Text;
using System.Text.RegularExpressions;
using GloryToRome.Engine.Models;

namespace GloryToRome.Console;

/// <summary>
/// Terminal styling with ANSI escape codes: a colour per material (and so per role), Jacks and
/// bold text set apart, and the frame glyphs, with ASCII fallbacks when the console cannot show
/// box-drawing characters. Styled text is measured with <see cref="VisibleLength"/>, which leaves
/// the escape codes out.
/// </summary>
public static partial class ConsoleColour
{
    private const string Esc = "\u001b[";
    private const string Reset = Esc + "0m";

    /// <summary>
    /// True when the console writes UTF-8, so the box-drawing glyphs can be shown.
    /// </summary>
    public static bool UnicodeEnabled { get; set; } = System.Console.OutputEncoding.CodePage == Encoding.UTF8.CodePage;

    public static string Times => UnicodeEnabled ? "\u00d7" : "x";
    public static string Dash => UnicodeEnabled ? "\u2014" : "-";
    public static string Check => UnicodeEnabled ? "\u2713" : "+";
    public static string ProgFull => UnicodeEnabled ? "\u2588" : "#";
    public static string ProgEmpty => UnicodeEnabled ? "\u2591" : ".";

    public static string BoxH => UnicodeEnabled ? "\u2550" : "=";
    public static string BoxV => UnicodeEnabled ? "\u2551" : "|";
    public static string BoxTL => UnicodeEnabled ? "\u2554" : "+";
    public static string BoxTR => UnicodeEnabled ? "\u2557" : "+";
    public static string BoxBL => UnicodeEnabled ? "\u255a" : "+";
    public static string BoxBR => UnicodeEnabled ? "\u255d" : "+";

    public static string PanelH => UnicodeEnabled ? "\u2500" : "-";
    public static string PanelV => UnicodeEnabled ? "\u2502" : "|";
    public static string PanelTL => UnicodeEnabled ? "\u250c" : "+";
    public static string PanelTR => UnicodeEnabled ? "\u2510" : "+";
    public static string PanelBL => UnicodeEnabled ? "\u2514" : "+";
    public static string PanelBR => UnicodeEnabled ? "\u2518" : "+";

    public static string Bold(string text) => Esc + "1m" + text + Esc + "22m";

    public static string Jack(string text) => Esc + "1;97m" + text + Esc + "22;39m";

    /// <summary>
    /// Each material has its own colour; a role takes the colour of its material.
    /// </summary>
    public static string ForMaterial(Material material, string text) => material switch
    {
        Material.Rubble => Colour("33", text),
        Material.Wood => Colour("32", text),
        Material.Brick => Colour("31", text),
        Material.Concrete => Colour("90", text),
        Material.Stone => Colour("34", text),
        Material.Marble => Colour("35", text),
        _ => text,
    };

    public static string ForRole(Role role, string text) => ForMaterial(MaterialRoleMap.GetMaterial(role), text);

    public static string ForCard(CardName name) => ForMaterial(name.GetMaterial(), name.ToString());

    /// <summary>A building's name in brackets, in its material's colour.</summary>
    public static string BuildingTag(CardName name) => "[" + ForCard(name) + "]";

    /// <summary>An exhausted site pile (count 0) is dimmed.</summary>
    public static string SiteCount(int count, string text) => count == 0 ? Esc + "2m" + text + Esc + "22m" : text;

    public static string Repeat(string text, int count) => string.Concat(Enumerable.Repeat(text, count));

    /// <summary>How many columns the text takes on screen: its length without escape codes.</summary>
    public static int VisibleLength(string text) => EscapeCode().Replace(text, "").Length;

    /// <summary>
    /// Cuts the text to at most <paramref name="width"/> visible columns, keeping the escape codes
    /// met on the way and closing any style they left open.
    /// </summary>
    public static string TruncateVisible(string text, int width)
    {
        var result = new StringBuilder();
        var visible = 0;
        var styled = false;
        var index = 0;
        while (index < text.Length && visible < width)
        {
            var code = EscapeCode().Match(text, index);
            if (code.Success && code.Index == index)
            {
                result.Append(code.Value);
                styled = true;
                index += code.Length;
                continue;
            }
            result.Append(text[index++]);
            visible++;
        }
        return styled ? result + Reset : result.ToString();
    }

    private static string Colour(string code, string text) => Esc + code + "m" + text + Esc + "39m";

    [GeneratedRegex("\u001b\\[[0-9;]*m")]
    private static partial Regex EscapeCode();
}
