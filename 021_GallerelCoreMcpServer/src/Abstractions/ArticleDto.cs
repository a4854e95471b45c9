/*
 * Article record with the detail record's fields except Content and Tags; the trailing three
 * default to null.
 */
namespace Gallerel.Core.McpServer.Abstractions;

public record ArticleDto(int Id, string Title, byte ContentType, byte DocumentType, DateTime? StartDate, DateTime? EndDate, DateTime? ReviewDate, bool IsActive, DateTime CreatedUtc, string? Slug = null,
    string?                GenerationSource = null, string? GenerationKey = null);
