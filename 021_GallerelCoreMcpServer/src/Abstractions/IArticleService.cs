namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// Service contract for the knowledge base articles.
/// </summary>
public interface IArticleService
{
    /// <summary>List articles with pagination. Optional <paramref name="documentType"/> narrows by document family.</summary>
    Task<IReadOnlyList<ArticleDto>> ListAsync(
        int take,
        int skip,
        byte? documentType = null,
        CancellationToken ct = default);

    /// <summary>Search articles whose title contains <paramref name="term"/>.</summary>
    Task<IReadOnlyList<ArticleDto>> SearchByTitleAsync(
        string term,
        int take,
        int skip,
        byte? documentType = null,
        CancellationToken ct = default);

    /// <summary>Load the article whose title matches <paramref name="title"/>. Returns <see langword="null"/> when missing.</summary>
    Task<ArticleDetailDto?> GetByTitleAsync(
        string title,
        byte? documentType = null,
        CancellationToken ct = default);

    /// <summary>Load the article whose slug matches <paramref name="slug"/>. Returns <see langword="null"/> when missing.</summary>
    Task<ArticleDetailDto?> GetBySlugAsync(
        string slug,
        CancellationToken ct = default);

    /// <summary>List article tags with pagination.</summary>
    Task<IReadOnlyList<ArticleTagDto>> ListTagsAsync(
        int take,
        int skip,
        CancellationToken ct = default);

    /// <summary>List articles attached to a particular tag identifier.</summary>
    Task<IReadOnlyList<ArticleDto>> ListByTagAsync(
        int tagId,
        int take,
        int skip,
        byte? documentType = null,
        CancellationToken ct = default);

    /// <summary>List articles whose custom metadata key matches <paramref name="customMetaDataName"/> and whose value contains <paramref name="valueContains"/>.</summary>
    Task<IReadOnlyList<ArticleDto>> ListByCustomMetaDataAsync(
        string customMetaDataName,
        string valueContains,
        int take,
        int skip,
        byte? documentType = null,
        CancellationToken ct = default);
}
