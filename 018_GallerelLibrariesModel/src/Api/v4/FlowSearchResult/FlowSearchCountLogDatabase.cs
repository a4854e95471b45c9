namespace Gallerel.Libraries.Model.Api.v4.FlowSearchResult
{
    /// <summary>
    /// Count of matching items within one log database. One entry per database taking part in the
    /// search.
    /// </summary>
    public class FlowSearchCountLogDatabase
    {
        /// <summary>
        /// Number of items to be expecte
        /// </summary>
        public long TotalNumberOfItemsAvailable { get; set; }

        /// <summary>
        /// <see cref="LogDatabase"/>
        /// </summary>
        public int LogDatabaseId { get; set; }
    }
}
