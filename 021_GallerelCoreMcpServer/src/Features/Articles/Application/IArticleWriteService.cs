/*
 * Declares article create, update and duplicate operations, each returning the resulting article
 * detail.
 */
namespace Gallerel.Core.McpServer.Features.Articles.Application;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Libraries.Model.Config;

/// <summary>Application service behind the MCP article write tools (create, update, duplicate).</summary>
public interface IArticleWriteService
{
    Task<ArticleDetailDto> CreateAsync(CreateArticleRequestDto request, CancellationToken ct = default);

    Task<ArticleDetailDto> UpdateAsync(UpdateArticleRequestDto request, CancellationToken ct = default);

    /// <summary>
    /// Duplicate identifies the source by slug; targetDocumentType is optional and defaults to
    /// null.
    /// </summary>
    Task<ArticleDetailDto> DuplicateAsync(
        string slug,
        string newTitle,
        ArticleDocumentType? targetDocumentType = null,
        CancellationToken ct = default);
}
