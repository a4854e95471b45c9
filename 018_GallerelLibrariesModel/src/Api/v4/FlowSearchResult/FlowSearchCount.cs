using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearchResult
{
    /// <summary>
    /// DTO that holds count information about one currently executed search.
    /// </summary>
    public class FlowSearchCount
    {
        /// <summary>
        /// How many items are available in each log database
        /// </summary>
        public List<FlowSearchCountLogDatabase> SearchCountInLogDatabases { get; set; }
        /// <summary>
        /// How many items are available in all log databases
        /// </summary>
        public long TotalNumberOfItemsAvailable { get; set; }
    }
}
