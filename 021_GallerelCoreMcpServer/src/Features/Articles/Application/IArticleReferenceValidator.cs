namespace Gallerel.Core.McpServer.Features.Articles.Application;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.DAL.Config;

/// <summary>Validation of tag and custom field (custom value) references for article write tools.</summary>
public interface IArticleReferenceValidator
{
    /// <summary>
    /// Tag ids are checked on their own; custom value ids are checked against an article.
    /// </summary>
    Task ValidateTagIdsAsync(IReadOnlyList<int> tagIds, CancellationToken ct);

    /// <summary>
    /// The articleId is null when the article does not exist yet, as on create.
    /// </summary>
    Task ValidateCustomValueIdsAsync(IReadOnlyList<int> customValueIds, int? articleId, CancellationToken ct);
}
