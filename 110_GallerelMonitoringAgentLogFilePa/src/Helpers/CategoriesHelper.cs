/*
 * Builds a new list of two categories on each call: one for correlated log file events and one for
 * arbitrary file content. Each category takes its id from ResourceCategoryIds and has a fixed name
 * and description.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Helpers
{
    using Gallerel.Libraries.Contracts.DataContracts;
    using Gallerel.MonitoringAgent.LogFileParser.Models;

    using System.Collections.Generic;

    public static class CategoriesHelper
    {
        public static List<Category> CreateCategories()
        {
            // The list is built fresh on each call, so a caller can add to it or remove from it
            // without changing what later callers get.
            return new List<Category>()
            {
                new Category() { CategoryId = ResourceCategoryIds.LogFileEvents, Name = "Log File Events", Description = "Monitor a set of correlated events based on the content in text-based files using a RegEx according to the specified monitoring configuration"  },
                new Category() { CategoryId = ResourceCategoryIds.ContentFile, Name = "Content File", Description = "Monitor arbitrary content in text-based files using a RegEx according to the specified monitoring configuration" }
            };
        }
    }
}
