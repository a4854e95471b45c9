namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of a Data Factory action operation.
/// </summary>
public class DataFactoryActionResult
{
    /// <summary>
    /// Gets or sets whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets whether the status is OK (alias for Success).
    /// </summary>
 public bool StatusOk => Success;

    /// <summary>
 /// Gets whether the operation was successful (alias for Success).
    /// </summary>
    public bool IsSuccess => Success;

    /// <summary>
    /// Gets whether the operation resulted in an error (inverse of Success).
    /// </summary>
    public bool IsError => !Success;

    /// <summary>
    /// Gets or sets the result message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// Gets or sets the pipeline run ID.
    /// </summary>
    public string? RunId { get; set; }

    /// <summary>
    /// Gets or sets the pipeline name.
    /// </summary>
    public required string PipelineName { get; set; }

    /// <summary>
    /// Gets or sets the data factory name.
    /// </summary>
    public required string DataFactoryName { get; set; }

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
    public static DataFactoryActionResult Succeeded(
        string pipelineName,
        string dataFactoryName,
        string message,
        string? runId = null)
    {
        // RunId is optional even on success, because not every action starts a pipeline run.
        // StatusOk, IsSuccess and IsError all derive from Success, so setting it once keeps the
        // three consistent.
        return new DataFactoryActionResult
        {
            Success = true,
            PipelineName = pipelineName,
            DataFactoryName = dataFactoryName,
            Message = message,
            RunId = runId
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static DataFactoryActionResult Failed(
        string pipelineName,
        string dataFactoryName,
        string message,
        string? errorMessage = null)
    {
        // RunId stays null on failure. PipelineName and DataFactoryName are required members and
        // are still set, so the failure can be tied back to its target.
        return new DataFactoryActionResult
        {
            Success = false,
            PipelineName = pipelineName,
            DataFactoryName = dataFactoryName,
            Message = message,
            ErrorMessage = errorMessage
        };
    }
}
