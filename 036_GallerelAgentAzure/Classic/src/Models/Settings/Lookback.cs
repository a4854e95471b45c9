using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Settings
{
    /// <summary>
    /// Look-back time span collection for selection in history look-back for DataFactories, Logic Apps and Function Apps.
    /// </summary>
    public static class Lookback
    {
        /// <summary>
        /// Gets the look back time spans.
        /// </summary>
        /// <value>The look back time spans.</value>
        public static Dictionary<int, string> LookbackTimeSpans
        {
            get
            {
                // Each call builds a new dictionary, so a caller that changes it does not affect
                // others. Keys are minutes, for example 1440 = 24 × 60 for "1 day" and 40320 = 4 ×
                // 10080 for "4 weeks".
                return new Dictionary<int, string>()
                {
                    { 5, "5 minutes" },
                    { 15, "15 minutes" },
                    { 30, "30 minutes" },
                    { 60, "1 hour" },
                    { 360, "6 hours" },
                    { 720, "12 hours" },
                    { 1440, "1 day" },
                    { 10080, "1 week" },
                    { 40320, "4 weeks" }
                };
            }
        }
    }
}
