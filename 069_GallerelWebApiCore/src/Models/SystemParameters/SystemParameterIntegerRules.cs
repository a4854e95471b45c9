/*
 * Holds a fixed table of lowest allowed values for certain integer system parameters, each paired
 * with a unit label. It rejects any value that falls below its entry.
 */
using Gallerel.Libraries.Core;

namespace Gallerel.WebAPICore.Models.SystemParameters
{
    /// <summary>
    /// Validates minimum allowed values for known integer system parameters.
    /// </summary>
    public static class SystemParameterIntegerRules
    {
        /// <summary>
        /// Keys match by exact ordinal comparison, so a key that differs only in letter case finds
        /// no rule. Most entries require at least 1, while the retention-day entries allow 0.
        /// </summary>
        private static readonly Dictionary<string, (int Minimum, string Unit)> Rules =
            new Dictionary<string, (int Minimum, string Unit)>(StringComparer.Ordinal)
            {
                [SystemParameterKeys.MessageProcessingMaxBodySize] = (1, "MB"),
                [SystemParameterKeys.MessageProcessingBatchSize] = (1, "events"),
                [SystemParameterKeys.CleanUpTimerInterval] = (1, "ms"),
                [SystemParameterKeys.CleanUpOverdueInterval] = (1, "ms"),
                [SystemParameterKeys.DaysToSplitDatabaseOn] = (1, "days"),
                [SystemParameterKeys.SizeToSplitDatabaseOn] = (1, "GB"),
                [SystemParameterKeys.DaysToKeepLogAudits] = (0, "days"),
                [SystemParameterKeys.DaysToKeepMonitorEvents] = (0, "days"),
                ["DaysToKeepErrorEventsWithoutData"] = (0, "days"),
                [SystemParameterKeys.DaysToKeepMessageContextDefault] = (0, "days")
            };

        /// <summary>
        /// Throws if the value is below the configured minimum for the parameter key.
        /// </summary>
        public static void EnsureWithinBounds(string key, int value)
        {
            // Keys with no entry pass unchecked, and so does a value equal to the minimum. For
            // MessageProcessingBatchSize, 1 passes and 0 throws; for DaysToKeepLogAudits, 0 passes
            // and -1 throws.
            if (Rules.TryGetValue(key, out var rule) && value < rule.Minimum)
            {
                // The message names the key, the minimum, its unit and the rejected value, for
                // example "must be 1 or higher (MB). 0 is not allowed."
                throw new ArgumentException(
                    $"Value for system parameter '{key}' must be {rule.Minimum} or higher ({rule.Unit}). {value} is not allowed.");
            }
        }
    }
}
