/*
 * Declares how planned BizTalk articles get their bindings, from the whole run state at once, and
 * how application names map to systems.
 */
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;

using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Resolves the bindings of the planned BizTalk articles and the application-to-system mappings.
/// </summary>
public interface IBizTalkArticleBindingService
{
    Task<BizTalkArticleBindingResult> ResolveAsync(
        BizTalkArticleRunContext context,
        BizTalkEnvironmentModel model,
        BizTalkRouteIndex routes,
        IReadOnlyList<BizTalkPlannedDocument> articles,
        BizTalkArticleGenerationRequest request,
        BizTalkRunTopology topology,
        CancellationToken ct = default);

    /// <summary>
    /// Works from stored name-to-id pairs plus the requested applications and returns mappings
    /// keyed by name. Warnings go through the caller's collection rather than the return value.
    /// </summary>
    Task<Dictionary<string, BizTalkApplicationSystemMapping>> ResolveApplicationSystemsAsync(
        IReadOnlyDictionary<string, int> stored,
        IEnumerable<BizTalkApplicationSystemRequest> requested,
        bool createIfMissing,
        Guid correlationId,
        ICollection<string> warnings);
}
