namespace Gallerel.Libraries.Model.Api.v4.FlowSearchResult
{
    /// <summary>
    /// Holds the count on available search field values.
    /// </summary>
    public class FlowSearchResultSearchFieldValuesCount
    {
        /// <summary>
        /// Search field that TotalNumberOfValues counts values for.
        /// </summary>
        public int SearchFieldId { get; set; }

        public int TotalNumberOfValues { get; set; }
    }
}
