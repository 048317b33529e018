/*
 * Turns a line of extra launch text into separate arguments, splitting on spaces outside double
 * quotes and dropping the quote characters themselves.
 */
using System.Text;

namespace XemuManager.Core.Xemu;

/// <summary>
/// Splits a line of extra command-line text the way a shell would.
/// </summary>
public static class CommandLine
{
    // An unquoted space separates; a quoted space does not, and the quotes are not an argument.
    public static List<string> Split(string? text)
    {
        List<string> arguments = new();
        StringBuilder current = new();

        void Finish()
        {
            // Empty pieces are dropped, so runs of spaces and an empty pair of quotes add nothing;
            // a b c in quotes stays one argument.
            if (current.Length > 0)
                arguments.Add(current.ToString());

            current.Clear();
        }

        bool quoted = false;

        foreach (char character in text ?? "")
        {
            if (character == '"')
                quoted = !quoted;
            else if (character == ' ' && !quoted)
                Finish();
            else
                current.Append(character);
        }

        Finish();
        return arguments;
    }
}
