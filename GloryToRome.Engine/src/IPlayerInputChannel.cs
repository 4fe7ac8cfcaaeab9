/*
 * Channel through which the engine asks a player for choices, confirmations and acknowledgements,
 * and refreshes that player's view. Each option pairs a display label with the value returned.
 * ChooseOptional offers a skip label, and ChooseMultiple takes either an exact count or a min-max
 * range.
 */
namespace GloryToRome.Engine.Models;

public interface IPlayerInputChannel
{
    void SetCurrentGame(GameState game);

    T ChooseOne<T>(string prompt, List<(string label, T value)> options);
    T ChooseZeroBased<T>(string prompt, List<(string label, T value)> options);
    T? ChooseOptional<T>(string prompt, List<(string label, T value)> options, string skipLabel = "Skip / Pass") where T : class;
    List<T> ChooseMultiple<T>(string prompt, List<(string label, T value)> options, int count);
    List<T> ChooseMultiple<T>(string prompt, List<(string label, T value)> options, int min, int max);

    bool Confirm(string prompt);
    void PressEnter(string message);
    void Notice(string message);

    void RefreshView(GameState game, PlayerState player, TurnPhase phase);
}
