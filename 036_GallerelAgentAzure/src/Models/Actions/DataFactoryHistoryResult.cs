namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of a Data Factory pipeline history operation.
/// </summary>
public class DataFactoryHistoryResult
{
    /// <summary>
    /// Gets or sets whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets the list of execution history entries.
    /// </summary>
    public List<DataFactoryHistoryEntry> Entries { get; set; } = [];

    /// <summary>
    /// Gets or sets the pipeline name.
    /// </summary>
    public required string PipelineName { get; set; }

    /// <summary>
    /// Gets or sets the data factory name.
    /// </summary>
    public required string DataFactoryName { get; set; }

    /// <summary>
    /// Gets or sets the total count of matching runs.
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    /// Gets or sets the current page number (1-indexed).
    /// </summary>
    public int CurrentPage { get; set; }

    /// <summary>
    /// Gets or sets the page size.
    /// </summary>
    public int PageSize { get; set; }

    /// <summary>
    /// Gets or sets the total number of pages.
    /// </summary>
    public int TotalPages { get; set; }

    /// <summary>
    /// Gets or sets the error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the result was generated.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful result with entries.
    /// </summary>
    public static DataFactoryHistoryResult Succeeded(
        string pipelineName,
        string dataFactoryName,
        List<DataFactoryHistoryEntry>? entries = null,
        int currentPage = 1,
        int pageSize = 25,
        int totalCount = 0)
    {
        // TotalPages rounds up. For example, totalCount 51 with pageSize 25 gives 51/25 = 2.04,
        // which becomes 3 pages, and totalCount 0 gives 0 pages. A pageSize of zero or less yields
        // 0 instead of dividing by zero. A negative totalCount with a positive size can give a
        // negative page count, because nothing here clamps it.
        return new DataFactoryHistoryResult
        {
            Success = true,
            PipelineName = pipelineName,
            DataFactoryName = dataFactoryName,
            Entries = entries ?? [],
            CurrentPage = currentPage,
            PageSize = pageSize,
            TotalCount = totalCount,
            TotalPages = pageSize > 0 ? (int)Math.Ceiling((double)totalCount / pageSize) : 0
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static DataFactoryHistoryResult Failed(
        string pipelineName,
        string dataFactoryName,
        string errorMessage,
        int currentPage = 1,
        int pageSize = 25)
    {
        // Counts are forced to zero, but the requested page and size are echoed back, so a caller
        // can retry with the same paging.
        return new DataFactoryHistoryResult
        {
            Success = false,
            PipelineName = pipelineName,
            DataFactoryName = dataFactoryName,
            CurrentPage = currentPage,
            PageSize = pageSize,
            TotalCount = 0,
            TotalPages = 0,
            ErrorMessage = errorMessage
        };
    }
}

/// <summary>
/// Represents a single execution history entry.
/// </summary>
public class DataFactoryHistoryEntry
{
    /// <summary>
    /// Gets or sets the run ID.
    /// </summary>
    public required string RunId { get; set; }

    /// <summary>
    /// Gets or sets the pipeline name.
    /// </summary>
    public required string PipelineName { get; set; }

    /// <summary>
    /// Gets or sets the run start time (UTC).
    /// </summary>
    public DateTimeOffset? RunStart { get; set; }

    /// <summary>
    /// Gets or sets the run end time (UTC).
    /// </summary>
    public DateTimeOffset? RunEnd { get; set; }

    /// <summary>
    /// Gets or sets the duration of the run.
    /// </summary>
    public TimeSpan? Duration { get; set; }

    /// <summary>
    /// Gets or sets the run status.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// Gets or sets the parameters used.
    /// </summary>
    public Dictionary<string, string>? Parameters { get; set; }

    /// <summary>
    /// Gets or sets the invoked by.
    /// </summary>
    public string? InvokedBy { get; set; }
}
