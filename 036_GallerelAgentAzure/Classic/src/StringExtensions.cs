using System;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// string.Contains with a comparison, which .NET Framework 4.8 does not have.
    /// </summary>
    internal static class StringExtensions
    {
        public static bool Contains(this string source, string value, StringComparison comparisonType) =>
            source.IndexOf(value, comparisonType) >= 0;
    }
}
