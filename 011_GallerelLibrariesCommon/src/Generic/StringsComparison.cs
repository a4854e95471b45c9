/*
 * String similarity measures written as extension methods: edit distance, its bounds, a 0-to-1
 * similarity score, Hamming distance and the longest common substring. The score and the
 * normalized distance build on LevenshteinDistance, the upper bound uses HammingDistance, and the
 * last two methods delegate to Strings.
 */
namespace Gallerel.Libraries.Common.Generic;

using System;
using System.Linq;
using System.Text;

/// <summary>
/// Add Extension methods to compare string with string, the higher value, the better match
/// </summary>
public static class StringsComparison
{
    /// <summary>
    /// Computes the edit distance with two rolling rows of length s.Length + 1 instead of a full
    /// matrix; for example, "kitten" and "sitting" give 3.
    /// </summary>
    public static double LevenshteinDistance(this string s, string t)
    {
        s = s?.Trim(); // trimming is optional
        t = t?.Trim(); // trimming is optional

        if (s == null || t == null)
        {
            // When one input is null, the result is the trimmed length of the other; when both are
            // null, it is 0.
            return s?.Length ?? t?.Length ?? 0;
        }

        if (s.Length == 0 || t.Length == 0)
        {
            return Math.Max(s.Length, t.Length);
        }

        if (s == t)
        {
            return 0;
        }

        var n = s.Length;
        var m = t.Length;

        var previousRow = new int[n + 1];
        var currentRow = new int[n + 1];

        for (int j = 0; j <= n; j++)
        {
            previousRow[j] = j;
        }

        for (int i = 1; i <= m; i++)
        {
            char t_i = t[i - 1]; // target char
            currentRow[0] = i;

            for (int j = 1; j <= n; j++)
            {
                int cost = s[j - 1] == t_i ? 0 : 1;
                // Each cell takes the cheapest of an insertion, a deletion, or a substitution that
                // costs nothing when the characters match.
                currentRow[j] = Math.Min(Math.Min(currentRow[j - 1] + 1, previousRow[j] + 1), previousRow[j - 1] + cost);
            }

            // swap rows
            int[] newRow = previousRow;
            // After the swap, previousRow holds the row just computed, which is why the result is
            // read from previousRow.
            previousRow = currentRow;
            currentRow = newRow;
        }

        return previousRow[n];
    }

    /// <summary>
    /// Subtracts the length difference, which every edit path must include; for "kitten" and
    /// "sitting" this gives 3 - 1 = 2. Lengths here are not trimmed, and null input throws.
    /// </summary>
    public static double NormalizedLevenshteinDistance(this string source, string target) =>
        LevenshteinDistance(source, target) - LevenshteinDistanceLowerBounds(source, target);

    /// <summary>
    /// With equal lengths, substitutions alone reach the target, so the Hamming distance is used;
    /// otherwise the longer length is used.
    /// </summary>
    public static double LevenshteinDistanceUpperBounds(this string source, string target) =>
        source.Length == target.Length
            ? HammingDistance(source, target)
            : source.Length > target.Length ? source.Length : target.Length > source.Length ? target.Length : 9999;

    public static double LevenshteinDistanceLowerBounds(this string source, string target) =>
        Math.Abs(source.Length - target.Length);

    public static double LevenshteinDistancePercentage(this string source, string target)
    {
        if (source == null || target == null)
        {
            return 0;
        }

        if (source.Length == 0 || target.Length == 0)
        {
            return 0;
        }

        if (source == target)
        {
            return 1;
        }

        var res = LevenshteinDistance(source, target);

        // Gives one minus the distance over the longer length, so "kitten" against "sitting" gives
        // 1 - 3/7, about 0.571. Null or empty input gives 0, and identical strings give 1.
        return 1.0 - res / Math.Max(source.Length, target.Length);
    }

    // Hamming from https://rosettacode.org/wiki/Hamming_distance#C.23
    public static double HammingDistance(this string source, string target) =>
        source.Length == target.Length ? source.Where((t, i) => !t.Equals(target[i])).Count() : 9999;

    // Inspired by: https://rosettacode.org/wiki/Longest_common_substring#C.23
    public static string LongestCommonSubstring(this string source, string target)
    {
        // Ignore empty input
        if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target))
        {
            return null;
        }

        // num[i, j] is the length of the common run ending at source[i] and target[j]; for "abcde"
        // and "xbcdy" the longest run is "bcd".
        int[,] num = new int[source.Length, target.Length];
        int maxlen = 0;
        int lastSubsBegin = 0;
        var sequenceBuilder = new StringBuilder();

        for (int i = 0; i < source.Length; i++)
        {
            for (int j = 0; j < target.Length; j++)
            {
                if (source[i] != target[j])
                {
                    num[i, j] = 0;
                }
                else
                {
                    // If matching, use values in array [i - 1, j - 1] to detect the length of the match
                    if (i == 0 || j == 0)
                    {
                        num[i, j] = 1;
                    }
                    else
                    {
                        num[i, j] = 1 + num[i - 1, j - 1];
                    }

                    // Only a strictly longer run replaces the stored one, so on ties the first run
                    // found is kept.
                    if (num[i, j] > maxlen)
                    {
                        maxlen = num[i, j]; // Maximal location found
                        int thisSubsBegin = i - num[i, j] + 1;

                        // A new maximum with the same start is the stored run plus source[i], so
                        // one character is appended; otherwise the builder is refilled from
                        // source.
                        if (lastSubsBegin == thisSubsBegin)
                        {
                            // Just append the character
                            sequenceBuilder.Append(source[i]);
                        }
                        else
                        {
                            // Created a new sequence so update the vars
                            lastSubsBegin = thisSubsBegin;
                            sequenceBuilder.Length = 0; // Remove any previous stored chars
                            sequenceBuilder.Append(source.Substring(lastSubsBegin, i + 1 - lastSubsBegin));
                        }
                    }
                }
            }
        }

        // Gives an empty string when no character is shared, and null only for null or empty
        // input.
        return sequenceBuilder.ToString();
    }

    /// <summary>
    /// Extension form of <see cref="Strings.Compare(string, string)"/>: equal ignoring case.
    /// </summary>
    public static bool Compare(this string firstString, string secondString) =>
        Strings.Compare(firstString, secondString);

    /// <summary>
    /// Writes two uppercase hex digits per byte, high nibble first, so { 0x0A, 0xFF } becomes
    /// "0AFF".
    /// </summary>
    public static string ByteArrayToHexString(this byte[] bytes) => Strings.ByteArrayToHexString(bytes);
}
