/*
 * Ruleset variant a game is played with: Republic or Imperium.
 */
namespace GloryToRome.Engine.Models;

public enum GameVersion
{
    Republic,
    Imperium,
}
