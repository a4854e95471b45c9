using System.Text.Json.Serialization;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

/// <summary>
/// Diagnostic details for a single label part that exists in the article's label body but is NOT
/// declared in <c>labelPlacement</c>.
/// </summary>
public record ArticleDanglingPartDto(
    /// <summary>The part name as it appears in the <c>@partName</c> marker of the label body.</summary>
    [property: JsonPropertyName("name")] string Name,
    /// <summary>Raw HTML content of the dangling part (between its <c>@partName</c> marker and the next marker).</summary>
    [property: JsonPropertyName("content")] string Content
);
