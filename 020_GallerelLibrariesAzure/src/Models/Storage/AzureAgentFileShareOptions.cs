namespace Gallerel.Libraries.Azure.Models.Storage
{
    using System;

    /// <summary>
    /// Options for exporting Azure File Share content.
    /// </summary>
    public sealed class AzureAgentFileShareOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether include child folders.
        /// </summary>
        public bool IncludeChildFolders { get; set; }

        /// <summary>
        /// Gets or sets a comma-separated list of folder path segment wildcards to exclude from traversal.
        /// Example: ".git,.svn,node_modules,.vs"
        /// </summary>
        public string ExcludeFolderPattern { get; set; }

        /// <summary>
        /// Gets or sets the maximum traversal depth (0 = only root).
        /// Nullable: null means unlimited depth.
        /// </summary>
        public int? MaxDepth { get; set; }

        /// <summary>
        /// Gets or sets optional wildcard filter for file names (e.g., "*.xml").
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the name filter is enabled.
        /// </summary>
        public bool FilterEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether filter size enabled.
        /// </summary>
        public bool FilterSizeEnabled { get; set; }

        /// <summary>
        /// Gets or sets the minimum size for the size filter.
        /// </summary>
        public long FilterSizeMin { get; set; }

        /// <summary>
        /// Gets or sets the maximum size for the size filter.
        /// </summary>
        public long FilterSizeMax { get; set; }


        /// <summary>
        /// Performance tuning: Page size hint per listing request.
        /// Typical values: 1000 (fine-grained), 5000 (default), 10000/15000 (very large shares).
        /// Note: The service may return fewer items per segment.
        /// </summary>
        public int PageSizeHint { get; set; } = 5000;

        /// <summary>
        /// Retry policy: Maximum retries for transient network errors.
        /// Default = 7.
        /// </summary>
        public int RetryMaxRetries { get; set; } = 7;

        /// <summary>
        /// Retry policy: Per-try network timeout in seconds.
        /// Default = 120.
        /// </summary>
        public int TryTimeoutSeconds { get; set; } = 120;

        /// <summary>
        /// Hydration concurrency: Degree of parallel metadata calls.
        /// Default = 6.
        /// </summary>
        public int HydrationDegreeOfParallelism { get; set; } = 6;

        /// <summary>
        /// Enables lazy hydration for filtered queries.
        /// When true (default), files are returned as partial objects first and hydrated after
        /// filtering—reducing read operations.
        /// When false, files are fully hydrated during traversal.
        /// </summary>
        public bool HydrateAfterFilter { get; set; } = true;

    }
}
