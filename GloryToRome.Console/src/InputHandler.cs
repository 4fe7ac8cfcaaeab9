using GloryToRome.Engine.Models;

namespace GloryToRome.Console;

/// <summary>
/// Reads and validates user input from standard input,
/// present choices as numbered menus.
/// Shows a help menu if '?' is pressed at any point
/// </summary>
public class InputHandler : IPlayerInputChannel
{
    private readonly TextReader _in;
    private readonly TextWriter _out;

    /// <summary>
    /// Function to call for help when '?' is typed
    /// </summary>
    public Action? HelpAction { get; set; }

    /// <summary>
    /// The input source. Defaults to <see cref="System.Console.In"/>.
    /// </summary>
    public TextReader Input => _in;

    /// <summary>
    /// The output destination. Defaults to <see cref="System.Console.Out"/>.
    /// </summary>
    public TextWriter Output => _out;

    /// <summary>
    /// Creates an <see cref="InputHandler"/>.
    /// </summary>
    /// <param name="input">
    /// The text reader to read input from. Defaults to <see cref="System.Console.In"/>.
    /// </param>
    /// <param name="output">
    /// The text writer to write prompts and results to. Defaults to <see cref="System.Console.Out"/>.
    /// </param>
    public InputHandler(TextReader? input = null, TextWriter? output = null)
    {
        _in = input ?? System.Console.In;
        _out = output ?? System.Console.Out;
    }

    /// <summary>
    /// Presents a numbered menu and returns the option selected by the user.
    /// </summary>
    /// <typeparam name="T">The type of value associated with each option.</typeparam>
    /// <param name="prompt">The message shown above the options.</param>
    /// <param name="options">
    /// The selectable options as (label, value) tuples.
    /// Labels are shown to the user; values are returned on selection.
    /// The option at list[0] is shown as '1', list[1] as '2', etc. 
    /// There are no zero-based options.
    /// </param>
    /// <returns>The value from the selected option tuple.</returns>
    public T ChooseOne<T>(
         string prompt,
         List<(string label, T value)> options)
    {
        // An empty list would leave no valid number, so the loop below could never return.
        if (options.Count == 0)
            throw new ArgumentException("Options list must not be empty.", nameof(options));

        PrintMenu(prompt, options);

        while (true)
        {
            _out.Write("> ");
            // A closed input stream throws, as in ChooseMultiple, rather than prompting forever.
            var input = (_in.ReadLine() ?? throw new InvalidOperationException("Input stream exhausted before a valid selection was made.")).Trim();

            // Show help message? 
            if (input is "?" or "h" or "H")
            {
                // Help may print other text, so the menu is printed again to put the numbers back
                // on screen.
                HelpAction?.Invoke();
                PrintMenu(prompt, options);
                continue;
            }

            // Entries are one-based, so entry n maps to options[n - 1]; "0", negatives and
            // anything above Count are rejected and the prompt repeats.
            if (int.TryParse(input, out var chosen) && chosen >= 1 && chosen <= options.Count)
                return options[chosen - 1].value;

            _out.WriteLine($"Invalid choice. Enter a number between 1 and {options.Count}.");
        }
    }

    /// <summary>
    /// Presents a numbered menu and returns the option selected by the user.
    /// Uses zero-based indexing (first option is 0).
    /// </summary>
    /// <typeparam name="T">The type of value associated with each option.</typeparam>
    /// <param name="prompt">The message shown above the options.</param>
    /// <param name="options">
    /// The selectable options as (label, value) tuples.
    /// Labels are shown to the user; values are returned on selection.
    /// The option at list[0] is shown as '0', list[1] as '1', etc.
    /// </param>
    /// <returns>The value from the selected option tuple.</returns>
    public T ChooseZeroBased<T>(
        string prompt,
        List<(string label, T value)> options)
    {
        // An empty list would leave no valid number, so the loop below could never return.
        if (options.Count == 0)
            throw new ArgumentException("Options list must not be empty.", nameof(options));

        PrintZeroBasedMenu(prompt, options);

        while (true)
        {
            _out.Write("> ");
            var input = (_in.ReadLine() ?? throw new InvalidOperationException("Input stream exhausted before a valid selection was made.")).Trim();

            // Show help message? 
            if (input is "?" or "h" or "H")
            {
                HelpAction?.Invoke();
                PrintZeroBasedMenu(prompt, options);
                continue;
            }

            // Here the entry is the list index itself, so the valid range is 0..Count-1; with
            // three options, "3" is rejected.
            if (int.TryParse(input, out var chosen) &&
                chosen >= 0 && chosen < options.Count)
                return options[chosen].value;

            _out.WriteLine($"Invalid choice. Enter a number between 0 and {options.Count - 1}.");
        }
    }

    /// <summary>
    /// Presents a numbered menu with element 0 shown where 0 means "none" or similar and returns the option selected by the user.
    /// Option 0 returns null, 1 is the first item etc. Entering "?" shows help
    /// (which is then invoked). This function will re-print the menu after invoking the help display.
    /// </summary>
    /// <typeparam name="T">The type of value associated with each option.</typeparam>
    /// <param name="prompt">The message shown above the options.</param>
    /// <param name="options">
    /// The selectable options as (label, value) tuples.
    /// Labels are shown to the user; values are returned on selection.
    /// The option at list[0] is shown as '1', list[1] as '2', etc.
    /// </param>
    /// <param name="skipLabel">The label shown for option 0.</param>
    /// <returns>The value from the selected option tuple, or null if option 0 was chosen.</returns>
    public T? ChooseOptional<T>(
        string prompt,
        List<(string label, T value)> options,
        string skipLabel = "Skip / Pass") where T : class
    {
        // An empty list is allowed because option 0 is always present, so "0" still ends the loop.
        PrintOptionalMenu(prompt, options, skipLabel);

        while (true)
        {
            _out.Write("> ");
            var input = (_in.ReadLine() ?? throw new InvalidOperationException("Input stream exhausted before a valid selection was made.")).Trim();

            // Show help message? 
            if (input is "?" or "h" or "H")
            {
                HelpAction?.Invoke();
                PrintOptionalMenu(prompt, options, skipLabel);
                continue;
            }

            // Zero is the skip choice and returns null, which is why T must be a reference type;
            // 1..Count map to options[n - 1].
            if (int.TryParse(input, out var chosen) &&
                chosen >= 0 && chosen <= options.Count)
                return chosen == 0 ? null : options[chosen - 1].value;

            _out.WriteLine($"Invalid choice. Enter a number between 0 and {options.Count}.");
        }
    }

    /// <summary>
    /// Presents a numbered menu and prompts the user to select exactly <paramref name="count"/> of the
    /// available options.
    /// This function will prompt the user to enter all their choices at once, separated by whitespace,
    /// after all the options have been displayed. For example, if there are three options and <paramref name="count"/>
    /// is set to 2, it will show three options and display a message such as 'Enter 2 numbers separated by spaces' and wait
    /// for two values in the range 1..3 to be entered, each separated by one or more spaces.
    /// To ask for separate choices as separate questions, use
    /// <see cref="ChooseOne"/> to ask the question twice.
    /// Option choices are given sequentially (i.e. the number entered can be a value between 1..options.Count).
    /// </summary>
    /// <typeparam name="T">The type of value associated with each option.</typeparam>
    /// <param name="prompt">The message shown above the options.</param>
    /// <param name="count">How many options to choose. Must be between 1 and the number of options available.</param>
    /// <param name="options">
    /// The selectable options as (label, value) tuples.
    /// Labels are shown to the user; values are returned on selection.
    /// </param>
    /// <returns>A list of the values corresponding to the options the user selected, in the user-selected order.</returns>
    public List<T> ChooseMultiple<T>(
        string prompt,
        List<(string label, T value)> options,
        int count)
    {
        // Passing count as both bounds forces exactly that many picks.
        return ChooseMultiple(prompt, options, count, count);
    }

    /// <summary>
    /// Presents a numbered menu and prompts the user to select between <paramref name="min"/> and
    /// <paramref name="max"/> of the available options, all on one line.
    /// </summary>
    /// <typeparam name="T">The type of value associated with each option.</typeparam>
    /// <param name="prompt">The message shown above the options.</param>
    /// <param name="min">Minimum number of options to choose (at least 1).</param>
    /// <param name="max">Maximum number of options to choose (at least <paramref name="min"/>).</param>
    /// <param name="options">
    /// The selectable options as (label, value) tuples.
    /// Labels are shown to the user; values are returned on selection.
    /// </param>
    /// <returns>A list of the values corresponding to the options the user selected, in the order entered.</returns>
    public List<T> ChooseMultiple<T>(
        string prompt,
        List<(string label, T value)> options,
        int min,
        int max)
    {
        if (min < 1)
            throw new ArgumentOutOfRangeException(nameof(min), "Minimum must be at least 1.");
        if (max < min)
            throw new ArgumentOutOfRangeException(nameof(max), "Maximum must be >= minimum.");
        if (options.Count < min)
            throw new ArgumentException(
                $"Cannot choose {min} items from {options.Count} options.", nameof(options));

        // A max above the option count is capped, since picks must be distinct; with max 5 and 3
        // options the user may enter at most 3.
        var effectiveMax = Math.Min(max, options.Count);

        // When the bounds meet, the message asks for an exact count, e.g. "Enter 2 numbers", and
        // uses the singular for 1.
        var message = min == effectiveMax
            ? $"Enter {min} number{(min == 1 ? "" : "s")} separated by spaces:"
            : $"Enter between {min} and {effectiveMax} numbers separated by spaces:";

        PrintMenu(prompt, options);
        _out.WriteLine(message);

        while (true)
        {
            _out.Write("> ");
            var rawInput = _in.ReadLine();

            // A closed stream throws here, as in the single-choice methods, instead of looping
            // forever on empty input.
            if (rawInput is null)
                // Input stream exhausted — escalate so callers DO NOT BLOCK ON INFINITE WAIT.
                throw new InvalidOperationException(
                    "Input stream exhausted before a valid selection was made.");
            
            var input = rawInput.Trim();

            // Only spaces separate picks; a tab or comma stays inside a token and fails to parse.
            var tokens = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            // Show help message? 
            if (tokens.Length == 1 && tokens[0] is "?" or "h" or "H")
            {
                HelpAction?.Invoke();
                PrintMenu(prompt, options);
                _out.WriteLine(message);
                continue;
            }

            // The count is checked before parsing, so too many or too few entries just repeat the
            // instruction.
            if (tokens.Length < min || tokens.Length > effectiveMax)
            {
                _out.WriteLine(message);
                continue;
            }

            var indices = new List<int>();
            var allValid = true;

            foreach (var token in tokens)
            {
                // A repeated number makes the whole line invalid; with "2 2" nothing is returned.
                if (!int.TryParse(token, out var n) || n < 1 || n > options.Count || indices.Contains(n))
                {
                    allValid = false;
                    break;
                }
                indices.Add(n);
            }

            if (!allValid)
            {
                _out.WriteLine($"Invalid input. Enter distinct numbers between 1 and {options.Count}.");
                continue;
            }

            // Values come back in the order typed, not the menu order.
            return indices.Select(i => options[i - 1].value).ToList();
        }
    }

    /// <summary>
    /// Prints a question and gets a yes/no/y/n answer from the user
    /// </summary>
    /// <param name="prompt">The text for the question </param>
    /// <returns>True if 'y' or 'yes' was entered.</returns>
    public bool Confirm(string prompt)
    {
        _out.WriteLine(prompt + " (y/n)");
        while (true)
        {
            _out.Write("> ");
            // Lower-casing makes "Y" and "YES" match too; a closed stream throws.
            var input = (_in.ReadLine() ?? throw new InvalidOperationException("Input stream exhausted before y or n was entered.")).Trim().ToLowerInvariant();
            if (input is "y" or "yes") return true;
            if (input is "n" or "no") return false;
            
            _out.WriteLine("Please enter y or n");
        }
    }

    /// <summary>
    /// Prints the message with a (Press Enter...) below and waits for the user to press Enter.
    /// </summary>
    /// <param name="message">What to print.</param>
    public void PressEnter(string message)
    {
        _out.WriteLine(message);
        _out.Write("(Press Enter to continue) ");
        // The line read is discarded; any text typed before Enter is ignored.
        _in.ReadLine();
    }

    /// <summary>
    /// Joins help to the game being played: '?' at any menu opens the help reference for it.
    /// </summary>
    public void SetCurrentGame(GameState game) => HelpAction = () => HelpReference.ShowHelp(_in, _out, game);

    public void Notice(string message) => _out.WriteLine(message);

    public void RefreshView(GameState game, PlayerState player, TurnPhase phase) =>
        new ScreenManager(_out, _in).ShowPlayerView(game, player, phase);

    private void PrintMenu<T>(string prompt, List<(string label, T value)> options)
    {
        _out.WriteLine(prompt);
        for (int i = 0; i < options.Count; i++)
            _out.WriteLine($"   {i + 1}. {options[i].label}");
    }

    private void PrintOptionalMenu<T>(string prompt, List<(string label, T value)> options, string skipLabel)
    {
        _out.WriteLine(prompt);
        _out.WriteLine("   0. " + skipLabel);
        for (int i = 0; i < options.Count; i++)
            _out.WriteLine($"   {i + 1}. {options[i].label}");
    }

    private void PrintZeroBasedMenu<T>(string prompt, List<(string label, T value)> options)
    {
        _out.WriteLine(prompt);
        for (int i = 0; i < options.Count; i++)
            _out.WriteLine($"   {i}. {options[i].label}");
    }
}
