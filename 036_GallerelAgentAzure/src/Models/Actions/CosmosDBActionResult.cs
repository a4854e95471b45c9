namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of a CosmosDB action operation.
/// </summary>
public class CosmosDBActionResult
{
    /// <summary>
    /// Gets or sets whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the result message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// Gets or sets the error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the result was generated.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static CosmosDBActionResult Succeeded(string message)
    {
        // ErrorMessage stays null. Message is the only text carried on success.
        return new CosmosDBActionResult
        {
            Success = true,
            Message = message
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static CosmosDBActionResult Failed(string message, string? errorMessage = null)
    {
        // errorMessage is optional, so a failure may carry only Message. Callers that display
        // details should fall back to Message when ErrorMessage is null.
        return new CosmosDBActionResult
        {
            Success = false,
            Message = message,
            ErrorMessage = errorMessage
        };
    }
}
