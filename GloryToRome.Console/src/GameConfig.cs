using GloryToRome.Engine.Models;

namespace GloryToRome.Console;

/// <summary>
/// What the local setup flow collected for a new game.
/// </summary>
public sealed record GameConfig(
    GameVersion Version,
    string[] PlayerNames,
    bool BuildingPowersEnabled,
    bool IncludeExpansion);
