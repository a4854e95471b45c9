using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Read-back and in-place refresh of saved BizTalk articles.
/// </summary>
public interface IBizTalkArticleRefreshService
{
    /// <summary>Reconstructs the selection snapshot for one saved article.</summary>
    BizTalkArticleSelectionDto GetSelection(int articleId);

    /// <summary>
    /// Reconstructs the selection from the title of an article.
    /// </summary>
    /// <param name="logAgentValueId">The monitored environment.</param>
    /// <param name="title">The article title.</param>
    BizTalkArticleSelectionDto FindSelectionByTitle(long logAgentValueId, string title);

    /// <summary>
    /// Reconstructs several saved-article selections at once.
    /// </summary>
    List<BizTalkArticleSelectionDto> GetSelections(IEnumerable<int> articleIds);

    /// <summary>
    /// The articles whose title is one of the given titles.
    /// </summary>
    /// <param name="logAgentValueId">The monitored environment.</param>
    /// <param name="titles">The exact titles to look for.</param>
    List<BizTalkArticleTitleMatchDto> FindSelectionsByTitles(long logAgentValueId, IEnumerable<string> titles);

    /// <summary>
    /// Re-renders saved articles with the given options.
    /// </summary>
    Task<BizTalkArticleRefreshResultDto> RefreshWithOptionsAsync(
        IReadOnlyCollection<int> articleIds,
        BizTalkRenderOptions? options,
        int? bizTalkMonitorAgentId,
        string domainUser,
        Guid correlationId,
        CancellationToken ct = default);

    /// <summary>The stored options of a saved article.</summary>
    BizTalkArticleStoredOptionsDto GetStoredOptions(int articleId);

    /// <summary>
    /// Re-renders the selected articles in place.
    /// </summary>
    /// <param name="articleIds">Ids of articles to refresh.</param>
    /// <param name="domainUser">Acting user.</param>
    /// <param name="correlationId">Correlation id.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>Per-row outcome.</returns>
    Task<BizTalkArticleRefreshResultDto> RefreshAsync(
        IReadOnlyCollection<int> articleIds,
        string domainUser,
        Guid correlationId,
        CancellationToken ct = default);

    /// <summary>
    /// Updates a saved article's selection.
    /// </summary>
    Task<BizTalkArticleRefreshResultDto> UpdateSelectionAsync(
        int articleId,
        BizTalkArticleSelectionUpdateRequest change,
        string domainUser,
        Guid correlationId,
        CancellationToken ct = default);
}
