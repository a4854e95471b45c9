/*
 * Settings classes for Application Insights monitoring. One block holds shared exclude filters and
 * Kusto queries, and each entry in SpecificApplicationInsights adds its own key, connection
 * string, resource id and queries. Flags default to true and lists start empty rather than null,
 * so the objects can be iterated without null checks.
 */
namespace Gallerel.Agent.Azure.Settings
{
    using System.Collections.Generic;

    public class ApplicationInsightsConfiguration
    {
        public bool Enabled { get; set; } = true;
        public string Description { get; set; } = string.Empty;
        public List<ApplicationInsightsExcludeFilter> ExcludeFilters { get; set; } = new List<ApplicationInsightsExcludeFilter>();
        public List<KustoQuery> Queries { get; set; } = new List<KustoQuery>();
        /// <summary>
        /// Each specific entry carries its own Queries list, kept apart from the shared Queries
        /// above.
        /// </summary>
        public List<SpecificApplicationInsightsConfiguration> SpecificApplicationInsights { get; set; } = new List<SpecificApplicationInsightsConfiguration>();
    }

    public class SpecificApplicationInsightsConfiguration
    {
        public string InstrumentationKey { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string ConnectionString { get; set; } = string.Empty;
        public string ResourceId { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
        public List<KustoQuery> Queries { get; set; } = new List<KustoQuery>();
    }

    public class KustoQuery
    {
        /// <summary>
        /// Visible starts true, so a query is visible unless it is explicitly set to false.
        /// </summary>
        public bool Visible { get; set; } = true;
        public string ExecuteCommand { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }

    public class ApplicationInsightsExcludeFilter
    {
        public bool Enabled { get; set; } = true;
        public string Filter { get; set; } = string.Empty;
    }
}
