/*
 * Declares route search over a monitored environment, integration key suggestions by pattern, and
 * direct access to its environment model together with its route index.
 */
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Searches the BizTalk routes of a monitored environment.
/// </summary>
public interface IBizTalkRouteSearchService
{
    Task<BizTalkRouteSearchResponseDto> SearchAsync(long logAgentValueId, BizTalkRouteQuery query, CancellationToken ct = default);

    Task<BizTalkIntegrationKeySuggestionsDto> SuggestIntegrationKeysAsync(long logAgentValueId, string pattern, CancellationToken ct = default);

    Task<(BizTalkEnvironmentModel, BizTalkRouteIndex)> GetRoutesAsync(long logAgentValueId, CancellationToken ct = default);

    /// <summary>
    /// Takes the same log agent value id as the other members, so each call names one environment.
    /// </summary>
    void Invalidate(long logAgentValueId);
}
