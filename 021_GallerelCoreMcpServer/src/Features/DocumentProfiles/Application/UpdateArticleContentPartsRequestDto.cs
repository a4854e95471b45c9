using System.Collections.Generic;
using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

/// <summary>Replaces the text of a profile-based article written by an MCP client, addressing
/// each content part by name.</summary>
/// <param name="Slug">Slug of the profile-based article.</param>
/// <param name="MainBody">New text of the Main Body; null leaves it unchanged.</param>
/// <param name="ContentParts">New text per content part, addressed by part name; parts left out
/// keep their text.</param>
/// <param name="Resolutions">One entry per dangling content part. Required while any part is dangling.</param>
public record UpdateArticleContentPartsRequestDto(
    [Description("Slug of the profile-based article")] string Slug,
    [Description("New text of the Main Body; omit to keep")] string? MainBody = null,
    [Description("New text per content part, addressed by part name; parts left out keep their text")] IReadOnlyList<ContentPartInput>? ContentParts = null,
    [Description("One entry per dangling content part (get_article_composition lists them); required while any remains")] IReadOnlyList<DanglingResolutionInput>? Resolutions = null);
