/*
 * Lobby choices a player can make: start the game or leave.
 */
namespace GloryToRome.Console;

public enum LobbyCommand
{
	Start,
	Leave,
}
