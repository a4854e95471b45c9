namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of retrieving function execution history.
/// </summary>
public class FunctionHistoryResult
{
    /// <summary>
    /// Gets or sets whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the function name.
    /// </summary>
    public required string FunctionName { get; set; }

    /// <summary>
    /// Gets or sets the function app name.
    /// </summary>
    public required string FunctionAppName { get; set; }

    /// <summary>
    /// Gets the list of execution history.
    /// </summary>
    public List<FunctionHistoryEntry> Entries { get; set; } = [];

    /// <summary>
    /// Gets or sets the total count of matching executions.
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
}

/// <summary>
/// Represents a single function execution history entry.
/// </summary>
public class FunctionHistoryEntry
{
    /// <summary>
    /// Gets or sets the invocation ID.
    /// </summary>
    public required string InvocationId { get; set; }

    /// <summary>
    /// Gets or sets the execution start time (UTC).
    /// </summary>
    public DateTimeOffset? StartTime { get; set; }

    /// <summary>
    /// Gets or sets the execution end time (UTC).
    /// </summary>
    public DateTimeOffset? EndTime { get; set; }

    /// <summary>
    /// Gets or sets the duration of the execution.
    /// </summary>
    public TimeSpan? Duration { get; set; }

    /// <summary>
    /// Gets or sets the execution status.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the HTTP status code.
    /// </summary>
    public int? StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the trigger type.
    /// </summary>
    public string? TriggerType { get; set; }
}
