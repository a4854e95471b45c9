namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Result model for Application Insights query action.
/// Contains KQL query results with columns and rows from Log Analytics.
/// </summary>
public class ApplicationInsightsQueryResult
{
    /// <summary>
    /// Indicates whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Human-readable success or error message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// The name of the Application Insights resource queried.
    /// </summary>
    public required string ApplicationInsightsName { get; set; }

    /// <summary>
    /// The KQL query that was executed.
    /// </summary>
    public string? Query { get; set; }

    /// <summary>
    /// The timespan of the query (ISO8601 format).
    /// </summary>
    public string? Timespan { get; set; }

    /// <summary>
    /// Column names from the query result.
    /// </summary>
    public List<string> Columns { get; set; } = new();

    /// <summary>
    /// Column types from the query result (e.g., "StringType", "IntType", "DateTimeType").
    /// </summary>
    public List<string> ColumnTypes { get; set; } = new();

    /// <summary>
    /// Number of rows returned by the query.
    /// </summary>
    public int RowCount { get; set; }

    /// <summary>
    /// Query result rows. Each row is a collection of column values.
    /// </summary>
    public List<List<object>> Rows { get; set; } = new();

    /// <summary>
    /// Query execution time in milliseconds.
    /// </summary>
    public long? ExecutionTimeMs { get; set; }

    /// <summary>
    /// Raw JSON response from the query.
    /// </summary>
    public string? RawResponse { get; set; }

    /// <summary>
    /// Error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Error code if the operation failed (Azure error code).
    /// </summary>
    public string? ErrorCode { get; set; }

    /// <summary>
    /// UTC timestamp when the operation was executed.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful result with query results.
    /// </summary>
    public static ApplicationInsightsQueryResult Succeeded(
        string applicationInsightsName,
        string message,
        string? query = null,
        string? timespan = null,
        List<string>? columns = null,
        List<string>? columnTypes = null,
        List<List<object>>? rows = null,
        long? executionTimeMs = null,
        string? rawResponse = null)
    {
        // RowCount comes from the given rows list, not from the columns, so 3 rows of any width
        // give 3. It is set once here and does not follow later edits to Rows.
        return new ApplicationInsightsQueryResult
        {
            Success = true,
            ApplicationInsightsName = applicationInsightsName,
            Message = message,
            Query = query,
            Timespan = timespan,
            Columns = columns ?? new(),
            ColumnTypes = columnTypes ?? new(),
            Rows = rows ?? new(),
            RowCount = rows?.Count ?? 0,
            ExecutionTimeMs = executionTimeMs,
            RawResponse = rawResponse
        };
    }

    /// <summary>
    /// Creates a failed result with error information.
    /// </summary>
    public static ApplicationInsightsQueryResult Failed(
        string applicationInsightsName,
        string message,
        string? errorMessage = null,
        string? errorCode = null,
        string? query = null)
    {
        // Columns, ColumnTypes and Rows keep their empty initializers, so a failed result has
        // empty lists rather than null ones.
        return new ApplicationInsightsQueryResult
        {
            Success = false,
            ApplicationInsightsName = applicationInsightsName,
            Message = message,
            ErrorMessage = errorMessage,
            ErrorCode = errorCode,
            Query = query,
            RowCount = 0
        };
    }

    /// <summary>
    /// Checks if the query returned any results.
    /// </summary>
    public bool HasResults => RowCount > 0;

    /// <summary>
    /// Checks if columns are available.
    /// </summary>
    public bool HasColumns => Columns.Count > 0;

    /// <summary>
    /// Checks if raw response is available.
    /// </summary>
    public bool HasRawResponse => !string.IsNullOrEmpty(RawResponse);

    /// <summary>
    /// Checks if error code is available.
    /// </summary>
    public bool HasErrorCode => !string.IsNullOrEmpty(ErrorCode);
}
