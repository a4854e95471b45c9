using System.Collections.Generic;
using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

/// <summary>Sets or removes the Document Profile of an article written by an MCP client.</summary>
/// <param name="Slug">Slug of the article.</param>
/// <param name="ProfileSlug">Slug of the new Document Profile; null removes it.</param>
/// <param name="Resolutions">One entry per section that no longer fits the new profile. Without
/// them nothing is saved and the refusal names the sections.</param>
public record SetArticleDocumentProfileRequestDto(
    [Description("Slug of the article")] string Slug,
    [Description("Slug of the new Document Profile, or null to remove the profile")] string? ProfileSlug,
    [Description("One entry per section that no longer fits the new profile; without them nothing is saved and the refusal names them")] IReadOnlyList<DanglingResolutionInput>? Resolutions = null);
