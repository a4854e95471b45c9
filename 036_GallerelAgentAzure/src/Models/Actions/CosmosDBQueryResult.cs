namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of a CosmosDB SQL query execution.
/// </summary>
public class CosmosDBQueryResult
{
    /// <summary>
    /// Gets or sets whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the human-readable result message.
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the list of column names returned by the query.
    /// </summary>
    public List<string> Columns { get; set; } = [];

    /// <summary>
    /// Gets or sets the rows of data, each row is a list of string values in column order.
    /// </summary>
    public List<List<string>> Rows { get; set; } = [];

    /// <summary>
    /// Gets or sets the raw JSON representation of the query results.
    /// </summary>
    public string RawJson { get; set; } = "[]";

    /// <summary>
    /// Gets or sets the error message if the query failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Creates a successful query result.
    /// </summary>
    public static CosmosDBQueryResult Ok(List<string> columns, List<List<string>> rows, string rawJson, string message)
    {
        // columns and rows are stored as the same list references that were passed in, not copies.
        // The caller should not keep mutating them after building the result.
        return new CosmosDBQueryResult
        {
            Success = true,
            Columns = columns,
            Rows = rows,
            RawJson = rawJson,
            Message = message
        };
    }

    /// <summary>
    /// Creates a failed query result.
    /// </summary>
    public static CosmosDBQueryResult Failed(string errorMessage)
    {
        // The error text is written to both ErrorMessage and Message, so callers that only show
        // Message still see the failure. Columns and Rows stay empty and RawJson stays "[]".
        return new CosmosDBQueryResult
        {
            Success = false,
            ErrorMessage = errorMessage,
            Message = errorMessage
        };
    }
}
