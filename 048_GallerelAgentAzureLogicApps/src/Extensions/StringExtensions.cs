/*
 * String helpers: one turns underscores into spaces, the other turns a numeric string into a
 * readable duration.
 */
using System;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.AzureLogicApps.Extensions
{
    public static class StringExtensions
    {
        public static string ReplaceUnderscoreWithWhiteSpace(this string source)
        {
            // Empty or whitespace input also throws ArgumentNullException, not only null.
            if (string.IsNullOrWhiteSpace(source))
            {
                throw new ArgumentNullException(nameof(source));
            }

            return source.Replace("_", " ");
        }

        public static string TryToReadableString(this string value)
        {
            try
            {
                var ticks = value.ParseCultureSafe();

                // If parsing yields NaN, the input is returned unchanged; any exception is wrapped
                // with the value in its message.
                if (!double.IsNaN(ticks))
                {
                    // The number is read as milliseconds, at 10000 ticks each, so "1500" becomes
                    // 15000000 ticks, 1.5 seconds.
                    var timeSpan = TimeSpan.FromTicks((long)(ticks * 10000));

                    return timeSpan.Floor().ToReadableString();
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not convert value " + value + " to a readable timespan", exception);
            }

            return value;
        }
    }
}
