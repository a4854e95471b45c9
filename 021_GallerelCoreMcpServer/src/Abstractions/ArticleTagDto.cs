/*
 * Immutable record of one tag: its id, name and active flag.
 */
namespace Gallerel.Core.McpServer.Abstractions;

public record ArticleTagDto(int Id, string Name, bool IsActive);
