using System.Globalization;

namespace Gallerel.Agent.AzureLogicApps.Extensions;

/// <summary>
/// Extensions for converting strings into values.
/// </summary>
/// <remarks>
/// Will try to ParseCultureSafe a value from the string.
/// </remarks>
public class Doubles
{
    /// <summary>
    /// Parses a value safely.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static double ParseCultureSafe(string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            // Invariant is tried first, so "1.5" parses anywhere. With NumberStyles.Any, "1,5"
            // reads as 15 before the current culture is tried.
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
                return result;

            if (double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out result))
                return result;
        }

        // Empty, whitespace or unparseable input yields NaN, so check with double.IsNaN.
        return double.NaN;
    }
}
