/*
 * Builds the two category definitions the agent reports under, pairing the fixed ids from
 * LogFileEventsCategories with display names and descriptions.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.LogFileEvents.Models;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileEvents.Helpers
{
    public static class CategoriesHelper
    {
        /// <summary>
        /// Returns a new list on every call, so a caller may change it without affecting others;
        /// ids are 1 for events and 2 for content.
        /// </summary>
        public static List<Category> CreateCategories()
        {
            List<Category> categories = new List<Category>();

            categories.Add(new Category() { CategoryId = LogFileEventsCategories.LogFileEvents, Name = "Log File Events", Description = "Check if two events occurs within a specific time span in log files" });
            categories.Add(new Category() { CategoryId = LogFileEventsCategories.LogFileContent, Name = "Log File Content", Description = "Checks the content of log files." });

            return categories;
        }
    }
}
