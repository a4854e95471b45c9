using System;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Common.RegEx
{
    public static class RegExValidator
    {
        /// <summary>
        /// Parses the pattern by matching it once against an empty string. Null or empty patterns
        /// count as invalid.
        /// </summary>
        public static bool IsRegExValid(string pattern)
        {
            if (string.IsNullOrEmpty(pattern)) return false;

            try
            {
                Regex.Match("", pattern);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }
    }
}
