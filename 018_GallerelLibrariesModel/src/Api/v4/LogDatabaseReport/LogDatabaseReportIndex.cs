namespace Gallerel.Libraries.Model.Api.v4.LogDatabaseReport
{
    /// <summary>
    /// DTO that holds fragmentation information for one index.
    /// </summary>
    public class LogDatabaseReportIndex
    {
        /// <summary>
        /// Gets or sets the table that the index belongs to.
        /// </summary>
        public string Table { get; set; } = null!;

        /// <summary>
        /// Gets or sets the name of the index.
        /// </summary>
        public string Index { get; set; } = null!;

        /// <summary>
        /// Gets or sets the index type.
        /// </summary>
        public string IndexType { get; set; } = null!;

        /// <summary>
        /// Gets or sets the average fragmentation of the index in percent.
        /// </summary>
        public double AvgFragInPercent { get; set; }

        /// <summary>
        /// Gets or sets the number of fragments in the index.
        /// </summary>
        public long FragmentCount { get; set; }

        /// <summary>
        /// Gets or sets the average fragment size in pages.
        /// </summary>
        public double AvgFragmentSizeInPages { get; set; }

        /// <summary>
        /// Gets or sets the total number of pages in the index.
        /// </summary>
        public long PageCount { get; set; }
    }
}
