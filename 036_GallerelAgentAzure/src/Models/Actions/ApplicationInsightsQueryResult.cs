/*
 * Carries the columns, rows and metadata of one query run against a telemetry component, built
 * through Succeeded or Failed. Columns, ColumnTypes and Rows are separate lists with no check that
 * their lengths agree or that each row holds one value per column. RowCount is a stored field, not
 * a live count of Rows: Succeeded fills it from the rows argument and HasResults reads it.
 * Changing Rows afterwards without updating RowCount therefore leaves HasResults out of step.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of an Application Insights KQL query execution.
/// </summary>
public class ApplicationInsightsQueryResult
{
    /// <summary>
    /// Indicates whether the operation succeeded or failed.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// A human-readable status message describing the result.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// The name of the Application Insights component.
    /// </summary>
    public required string ApplicationInsightsName { get; set; }

    /// <summary>
    /// The KQL query that was executed.
    /// </summary>
    public string? Query { get; set; }

    /// <summary>
    /// The timespan used for the query execution.
    /// </summary>
    public string? Timespan { get; set; }

    /// <summary>
    /// Column names returned by the query.
    /// </summary>
    public List<string> Columns { get; set; } = new();

    /// <summary>
    /// Column data types returned by the query.
    /// </summary>
    public List<string> ColumnTypes { get; set; } = new();

    /// <summary>
    /// Query result rows as lists of column values.
    /// </summary>
    public List<List<object>> Rows { get; set; } = new();

    /// <summary>
    /// Number of rows returned by the query.
    /// </summary>
    public int RowCount { get; set; }

    /// <summary>
    /// Query execution time in milliseconds.
    /// </summary>
    public long? ExecutionTimeMs { get; set; }

    /// <summary>
    /// Raw JSON response from the Application Insights API.
    /// </summary>
    public string? RawResponse { get; set; }

    /// <summary>
    /// Detailed error information (populated on failure).
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Error code from the Application Insights service (populated on failure).
    /// </summary>
    public string? ErrorCode { get; set; }

    /// <summary>
    /// Creates a result instance for successful query execution.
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
        // RowCount is taken from the original argument: a null rows argument gives an empty Rows
        // list and RowCount 0, while three rows give RowCount 3 and HasResults true. Supplied
        // lists are stored as the same instances, not copied.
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
    /// Creates a result instance for a failed query operation.
    /// </summary>
    public static ApplicationInsightsQueryResult Failed(
        string applicationInsightsName,
        string message,
        string? errorMessage = null,
        string? errorCode = null,
        string? query = null)
    {
        // The query text is stored on failure as well, next to ErrorCode. Columns and rows stay
        // the empty lists from their initializers, and RowCount 0 matches the int default, so
        // HasResults, HasColumns and HasRawResponse are all false, while HasErrorCode is true only
        // for a non-empty code.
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
    /// Gets the timestamp when the query was executed.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Indicates if the query returned any results.
    /// </summary>
    public bool HasResults => RowCount > 0;

    /// <summary>
    /// Indicates if any columns were returned by the query.
    /// </summary>
    public bool HasColumns => Columns.Count > 0;

    /// <summary>
    /// Indicates if there is a raw response stored.
    /// </summary>
    public bool HasRawResponse => !string.IsNullOrEmpty(RawResponse);

    /// <summary>
    /// Indicates if there is an error code.
    /// </summary>
    public bool HasErrorCode => !string.IsNullOrEmpty(ErrorCode);
}
