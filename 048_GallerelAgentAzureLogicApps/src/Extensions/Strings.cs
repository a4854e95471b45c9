using System.Globalization;
using Gallerel.Agent.AzureLogicApps.Extensions;

namespace Gallerel.Agent.AzureLogicApps.Extensions;

/// <summary>
/// Provides extension methods for String objects.
/// </summary>
public static class Strings
{
    /// <summary>
    /// Compare two string and tell if they are equal.
    /// </summary>
    /// <param name="firstString"></param>
    /// <param name="secondString"></param>
    /// <param name="ignoreCase"></param>
    /// <returns></returns>
    public static bool Compare(this string firstString, string secondString, bool ignoreCase = true)
    {
        var equal = string.Compare(firstString, secondString, ignoreCase, CultureInfo.CurrentCulture) == 0;

        return equal;
    }

    /// <summary>
    /// Tell if two strings are equal, ignoring case; two nulls are equal.
    /// </summary>
    public static bool EqualsTo(this string? firstString, string? secondString) =>
        string.Equals(firstString, secondString, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Converts milliseconds in string to readable timespan based on resource tuning settings.
    /// </summary>
    /// <param name="value">Milliseconds as string</param>
    /// <returns>C# timespan string</returns>
    public static string TryToReadableString(this string value)
    {
        try
        {
            var milliseconds = Doubles.ParseCultureSafe(value);

            if (!double.IsNaN(milliseconds))
            {
                var timeSpan = TimeSpan.FromTicks(((long)(milliseconds * 10_000)));

                string readableTimespan = timeSpan.Floor(1).ToReadableString(1, TimeSpans.DisplayFormat.Short);

                return readableTimespan;
            }
        }
        catch (Exception ex)
        {
            throw new Exception($"Could not convert value {value} to a readable timespan", ex);
        }

        return value;
    }
}
