/*
 * Builds the fixed catalogue of monitoring-agent categories, each pairing a NonEventsCategories
 * identifier with a display name and a description. It holds no state, and each call returns a
 * freshly allocated list.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.NonEvents.Models;

namespace Gallerel.MonitoringAgent.NonEvents.Helpers
{
    using System.Collections.Generic;

    public static class CategoriesHelper
    {
        /// <summary>
        /// Create a list of agent categories.
        /// </summary>
        /// <returns>List of Category</returns>
        public static List<Libraries.Contracts.DataContracts.Category> CreateCategories()
        {
            // The list holds eight entries in a fixed order. Because a new list and new Category
            // objects are created per call, a caller may sort or edit the result without affecting
            // later callers.
            return new List<Libraries.Contracts.DataContracts.Category>()
            {
                new Category()
                {
                    // The runtime-configuration category is displayed under the name "Non-Events",
                    // while the other entries are named after the interval or ACK/NAK check they
                    // describe.
                    CategoryId = NonEventsCategories.Agent,
                    Name = "Non-Events",
                    Description = "Configure the agent at runtime."
                },
                new Category()
                {
                    CategoryId = NonEventsCategories.FullInterval,
                    Name = "Full Interval",
                    Description = "Check the number of logged messages in the Log View against user-defined Min/Max thresholds."
                },
                new Category()
                {
                    CategoryId = NonEventsCategories.PartialInterval,
                    Name = "Partial Interval",
                    Description = "Check partial intervals within the Full Interval configuration."
                },
                new Category()
                {
                    CategoryId = NonEventsCategories.PartialIntervalMultipleDays,
                    Name = "Partial Interval - Multiple Days",
                    Description = "Check Partial Intervals across multiple days within the Full Interval configuration."
                },
                new Category()
                {
                    CategoryId = NonEventsCategories.PartialIntervalSlidingWindow,
                    Name = "Partial Interval - Sliding Window",
                    Description = "Check a Sliding Interval within the Partial Interval configuration."
                },
                new Category()
                {
                    CategoryId = NonEventsCategories.PartialIntervalSlidingWindowMultipleDays,
                    Name = "Partial Interval - Sliding Window - Multiple Days",
                    Description = "Check a Sliding Interval over selected days within the Partial Interval configuration."
                },
                new Category()
                {
                    CategoryId = NonEventsCategories.MonthlyInterval,
                    Name = "Monthly Interval",
                    Description = "Check Monthly Intervals."
                },
                new Category()
                {
                    CategoryId = NonEventsCategories.AckNak,
                    Name = "ACK/NAK",
                    Description = "Use ACK to indicate successful message transmission or handling, and NAK to indicate failure."
                }
            };
        }
    }
}
