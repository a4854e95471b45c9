namespace Gallerel.Core.McpServer.Features.DocumentationGeneration.Application;

/// <summary>
/// Serialised representation of one configuration entity for inclusion in a doc-gen prompt.
/// </summary>
/// <param name="Kind">Short kind key: <c>messageboxdb</c>, <c>webapi</c>, <c>eventhub</c>, etc.</param>
/// <param name="Id">Database integer ID.</param>
/// <param name="Name">Display name of the entity.</param>
/// <param name="Type">Domain-specific sub-type / provider / protocol (e.g. <c>opentelemetrylogger</c>, <c>MessageBoxDb</c>).</param>
/// <param name="Description">User-supplied description from the Gallerel admin UI. May be <c>null</c> or empty.</param>
/// <param name="Facts">Kind-specific key/value pairs extracted from the configuration / ConfigurationData JSON.</param>
public record DocumentationEntityDto(
    string Kind,
    int Id,
    string Name,
    string Type,
    string? Description,
    IReadOnlyDictionary<string, string> Facts);
