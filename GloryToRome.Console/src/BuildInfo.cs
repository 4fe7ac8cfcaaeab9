namespace GloryToRome.Console;

/// <summary>
/// The client's version, shown in the main menu's title.
/// </summary>
public static class BuildInfo
{
    public static string Version { get; } =
        "v" + (typeof(BuildInfo).Assembly.GetName().Version?.ToString(3) ?? "0.0.0");
}
