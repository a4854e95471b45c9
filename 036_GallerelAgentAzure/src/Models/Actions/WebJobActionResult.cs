using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Actions
{
    /// <summary>
    /// Response model for WebJob action operations (history, output, console).
    /// </summary>
    public class WebJobActionResult
    {
        /// <summary>
        /// Whether the operation was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// A human-readable message describing the result.
        /// </summary>
        public required string Message { get; set; }

        /// <summary>
        /// Timestamp when the result was created (UTC).
        /// </summary>
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// The history ID for the executed action (for correlation).
        /// </summary>
        public string? HistoryId { get; set; }

        /// <summary>
        /// Error message if the operation failed.
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public static WebJobActionResult Succeeded(string message, string? historyId = null) => new()
        {
            Success = true,
            Message = message,
            HistoryId = historyId
        };

        /// <summary>
        /// Creates a failed result.
        /// </summary>
        public static WebJobActionResult Failed(string message, string? errorMessage = null) => new()
        {
            Success = false,
            Message = message,
            ErrorMessage = errorMessage
        };
    }

    /// <summary>
    /// History response model for WebJob detail view.
    /// </summary>
    public class WebJobHistoryResult
    {
        /// <summary>
        /// Whether the operation was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The WebJob name.
        /// </summary>
        public required string WebJobName { get; set; }

        /// <summary>
        /// Current status of the WebJob.
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// The run command (file path) for the WebJob.
        /// </summary>
        public string? RunCommand { get; set; }

        /// <summary>
        /// WebJob type: Triggered or Continuous.
        /// </summary>
        public required string WebJobType { get; set; }

        /// <summary>
        /// History entries with status and timestamps.
        /// </summary>
        public List<WebJobHistoryEntry> Entries { get; set; } = new();

        /// <summary>
        /// Total count of available history entries.
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// Current page number.
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        /// Page size.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Total number of pages.
        /// </summary>
        public int TotalPages { get; set; }

        /// <summary>
        /// Error message if the operation failed.
        /// </summary>
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// Individual history entry for a WebJob action.
    /// </summary>
    public class WebJobHistoryEntry
    {
        /// <summary>
        /// The unique identifier for this history entry.
        /// </summary>
        public required string Id { get; set; }

        /// <summary>
        /// The output URL for download/view content.
        /// </summary>
        public string? OutputUrl { get; set; }

        /// <summary>
        /// Start time of the job execution.
        /// </summary>
        public DateTimeOffset? StartTime { get; set; }

        /// <summary>
        /// End time of the job execution.
        /// </summary>
        public DateTimeOffset? EndTime { get; set; }

        /// <summary>
        /// Duration of the job execution.
        /// </summary>
        public TimeSpan? Duration { get; set; }

        /// <summary>
        /// Status of the job execution.
        /// </summary>
        public string? Status { get; set; }
    }

    /// <summary>
    /// Output response model for WebJob output view.
    /// </summary>
    public class WebJobOutputResult
    {
        /// <summary>
        /// Whether the operation was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The WebJob name.
        /// </summary>
        public required string WebJobName { get; set; }

        /// <summary>
        /// The output file name.
        /// </summary>
        public string? FileName { get; set; }

        /// <summary>
        /// The output file content (text).
        /// </summary>
        public string? Content { get; set; }

        /// <summary>
        /// List of available output files.
        /// </summary>
        public List<WebJobOutputFile> Files { get; set; } = new();

        /// <summary>
        /// Error message if the operation failed.
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// For download actions: the output content.
        /// </summary>
        public string? DownloadContent { get; set; }

        /// <summary>
        /// For download actions: content type.
        /// </summary>
        public string? ContentType { get; set; }

        /// <summary>
        /// For download actions: format type.
        /// </summary>
        public string? Format { get; set; }

        /// <summary>
        /// For download actions: file size in bytes.
        /// </summary>
        public long? Size { get; set; }

        /// <summary>
        /// For download actions: file name.
        /// </summary>
        public string? Name { get; set; }
    }

    /// <summary>
    /// Individual output file from a WebJob.
    /// </summary>
    public class WebJobOutputFile
    {
        /// <summary>
        /// The output file name.
        /// </summary>
        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// The output file content.
        /// </summary>
        public string Content { get; set; } = string.Empty;

        /// <summary>
        /// Timestamp of the output.
        /// </summary>
        public DateTimeOffset? Timestamp { get; set; }
    }

    /// <summary>
    /// Console response model for WebJob console view.
    /// </summary>
    public class WebJobConsoleResult
    {
        /// <summary>
        /// Whether the operation was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The WebJob name.
        /// </summary>
        public required string WebJobName { get; set; }

        /// <summary>
        /// Current status of the WebJob.
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// Console output text.
        /// </summary>
        public string? ConsoleText { get; set; }

        /// <summary>
        /// Error message if the operation failed.
        /// </summary>
        public string? ErrorMessage { get; set; }
    }
}
