/*
 * Immutable record of one article with its content and tag names; slug and generation fields
 * default to null if omitted.
 */
namespace Gallerel.Core.McpServer.Abstractions;

public record ArticleDetailDto(int Id, string Title, string Content, byte ContentType, byte DocumentType, DateTime? StartDate, DateTime? EndDate, DateTime? ReviewDate, bool IsActive, DateTime CreatedUtc, IReadOnlyList<string> Tags, string? Slug = null,
    string?                      GenerationSource = null, string? GenerationKey = null);
