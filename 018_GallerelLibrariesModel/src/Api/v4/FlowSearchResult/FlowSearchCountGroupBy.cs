using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearchResult
{
    /// <summary>
    /// DTO that holds count information when using group by property vs <see cref="FlowSearchCount"/>
    /// </summary>
    public class FlowSearchCountGroupBy
    {

        /// <summary>
        /// Referens to each Log Database hit when counting.
        /// </summary>
        public List<FlowSearchCountLogDatabaseGroupBy> SearchCountInLogDatabases { get; set; }
        /// <summary>
        /// Total number of Groups that can be returned depended on group by.
        /// </summary>
        public long TotalNumberOfGroupsAvailable { get; set; }
        /// <summary>
        /// Total number of Items that will be returned.
        /// </summary>
        public long TotalNumberOfItemsAvailable { get; set; }

        /// <summary>
        /// Size of the largest group. Together with MinNumberOfItemsPerGroup it gives the spread of
        /// group sizes across all log databases.
        /// </summary>
        public long MaxNumberOfItemsPerGroup { get; set; }
        /// <summary>
        /// Size of the smallest group.
        /// </summary>
        public long MinNumberOfItemsPerGroup { get; set; }

    }
}
