/*
 * Answers every IPlayerInputChannel menu from one Random seeded once in the constructor. A game
 * that uses the same seeds therefore gets the same answers on every run. The view, notice and
 * press-enter calls do nothing.
 */
using GloryToRome.Engine.Models;

namespace GloryToRome.Tests;

/// <summary>
/// A player who answers every menu at random from a seeded source, so a whole game plays out the
/// same way on every run.
/// </summary>
public sealed class ScriptedChannel(int seed) : IPlayerInputChannel
{
    private readonly Random _random = new(seed);

    public void SetCurrentGame(GameState game) { }
    public T ChooseOne<T>(string prompt, List<(string label, T value)> options) => Pick(options);
    public T ChooseZeroBased<T>(string prompt, List<(string label, T value)> options) => Pick(options);
    /// <summary>
    /// Skips on an empty list, and otherwise skips with chance one in four.
    /// </summary>
    public T? ChooseOptional<T>(string prompt, List<(string label, T value)> options, string skipLabel = "Skip / Pass") where T : class =>
        options.Count == 0 || _random.Next(4) == 0 ? null : Pick(options);
    public List<T> ChooseMultiple<T>(string prompt, List<(string label, T value)> options, int count) =>
        ChooseMultiple(prompt, options, count, count);
    public List<T> ChooseMultiple<T>(string prompt, List<(string label, T value)> options, int min, int max)
        => options.OrderBy(_ => _random.Next()).Take(_random.Next(min, Math.Min(max, options.Count) + 1)).Select(o => o.value).ToList();
    /// <summary>
    /// Confirms half of the time.
    /// </summary>
    public bool Confirm(string prompt) => _random.Next(2) == 0;
    public void PressEnter(string message) { }
    public void Notice(string message) { }
    public void RefreshView(GameState game, PlayerState player, TurnPhase phase) { }

    private T Pick<T>(List<(string label, T value)> options) => options[_random.Next(options.Count)].value;
}
