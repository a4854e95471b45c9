/*
 * Plain data shapes for Document Profiles: a summary row used by listings, and one sorted part
 * with optional snippet and section fields.
 */
namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

public record DocumentProfileSummaryDto(int Id, string Title, string Slug);

public record DocumentProfilePartDto(
    int PartId,
    string Kind,
    string Name,
    int SortOrder,
    bool IsMainBody,
    string? SnippetSlug,
    string? SnippetTitle,
    bool IsRequired = false,
    string? SectionKey = null);
