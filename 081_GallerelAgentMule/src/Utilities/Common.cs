using System.Globalization;

namespace Gallerel.Agent.Mule.Utilities;

/// <summary>
/// String helpers of the agent.
/// </summary>
public static class Common
{
    /// <summary>
    /// True when the strings are equal in the current culture, ignoring case when asked; two nulls
    /// are equal.
    /// </summary>
    public static bool Compare(string? firstString, string? secondString, bool ignoreCase) =>
        string.Compare(firstString, secondString, ignoreCase, CultureInfo.CurrentCulture) == 0;
}
