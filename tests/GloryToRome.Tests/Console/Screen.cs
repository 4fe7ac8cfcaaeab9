using System.Text.RegularExpressions;

namespace GloryToRome.Tests.Console;

/// <summary>
/// A terminal for a test: what the program writes, and a player who reads what was written since
/// the last answer and replies to it.
/// </summary>
public sealed partial class Screen : TextReader
{
    private readonly Func<string, string?> _reply;
    private int _seen;

    public Screen(Func<string, string?> reply)
    {
        _reply = reply;
        Output = TextWriter.Synchronized(_written);
    }

    public Screen(params string[] lines) : this(_ => null)
    {
        var queue = new Queue<string>(lines);
        // The end of the script reads as a closed stream once; reading past it again fails the test.
        var ended = false;
        _reply = _ =>
        {
            if (queue.Count > 0) return queue.Dequeue();
            if (ended) throw new InvalidOperationException("Script exhausted.");
            ended = true;
            return null;
        };
    }

    private readonly StringWriter _written = new();

    /// <summary>Synchronised, so a test may read what was written while the program writes.</summary>
    public TextWriter Output { get; }

    /// <summary>Everything written so far, without the styling escape codes.</summary>
    public string Text
    {
        get { lock (Output) return Plain(_written.ToString()); }
    }

    public static string Plain(string text) => EscapeCode().Replace(text, "");

    public override string? ReadLine()
    {
        string fresh;
        lock (Output)
        {
            var text = _written.ToString();
            fresh = Plain(text[_seen..]);
            _seen = text.Length;
        }
        return _reply(fresh);
    }

    [GeneratedRegex("\u001b\\[[0-9;]*m")]
    private static partial Regex EscapeCode();
}
