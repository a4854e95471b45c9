/*
 * Computes a one-based line and column for a character offset in a source body by counting the
 * line breaks that start before that offset.
 */
using System;
using System.Text.RegularExpressions;

namespace Gallerel.Plugin.SearchField.Formula.FormulaParser;

public readonly struct Location
{
    /// <summary>
    /// "\r\n" is tried first, so a Windows line break counts as one line, not two.
    /// </summary>
    private static readonly Regex _lineRegex = new("\r\n|[\n\r]", RegexOptions.ECMAScript);

    public Location(ISource source, int position)
    {
        Line = 1;
        Column = position + 1;

        var matches = _lineRegex.Matches(source.Body);

        foreach (Match match in matches)
        {
            if (match.Index >= position)
            {
                return;
            }

            Line += 1;
            Column = position + 1 - (match.Index + match.Length);
        }
    }

    public int Column { get; }
    public int Line { get; }
}
