using System.Text.Json.Serialization;

namespace Boomi.Execution;

/// <summary>
/// One document a connector handled in an execution (the platform's GenericConnectorRecord).
/// </summary>
public class DocumentMetadata
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("executionId")]
    public string ExecutionId { get; set; } = string.Empty;

    /// <summary>
    /// The document's place among the documents of the execution.
    /// </summary>
    [JsonPropertyName("documentIndex")]
    public int DocumentIndex { get; set; }

    /// <summary>
    /// Which run of the document this record is (0 when the platform gives none).
    /// </summary>
    [JsonPropertyName("attempt")]
    public int Attempt { get; set; }

    [JsonPropertyName("connectorType")]
    public string? ConnectorType { get; set; }

    [JsonPropertyName("actionType")]
    public string? ActionType { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("errorMessage")]
    public string? ErrorMessage { get; set; }

    [JsonPropertyName("dateProcessed")]
    public DateTimeOffset DateProcessed { get; set; }
}
