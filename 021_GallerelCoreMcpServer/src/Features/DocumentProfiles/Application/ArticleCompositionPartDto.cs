/*
 * Immutable positional record for one composition part; IsRequired defaults false, SectionKey
 * null.
 */
namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

public record ArticleCompositionPartDto(
    string Name,
    string Kind,
    bool IsMainBody,
    string Content,
    string? SnippetSlug,
    bool IsRequired = false,
    string? SectionKey = null);
