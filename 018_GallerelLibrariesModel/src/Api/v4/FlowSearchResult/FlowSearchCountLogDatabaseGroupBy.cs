namespace Gallerel.Libraries.Model.Api.v4.FlowSearchResult
{
    /// <summary>
    /// DTO that holds count information when using group by property vs <see cref="FlowSearchCount"/>
    /// </summary>
    public class FlowSearchCountLogDatabaseGroupBy
    {
        /// <summary>
        /// Total number of Groups that can be returned depended on group by.
        /// </summary>
        public long TotalNumberOfGroupsAvailable { get; set; }
        /// <summary>
        /// Total number of Items that will be returned.
        /// </summary>
        public long TotalNumberOfItemsAvailable { get; set; }

        /// <summary>
        /// Largest group size within this single log database.
        /// </summary>
        public long MaxNumberOfItemsPerGroup { get; set; }
        /// <summary>
        /// Smallest group size within this single log database.
        /// </summary>
        public long MinNumberOfItemsPerGroup { get; set; }

        /// <summary>
        /// LogDatabase reference
        /// </summary>
        public int LogDatabaseId { get; set; }
    }
}
