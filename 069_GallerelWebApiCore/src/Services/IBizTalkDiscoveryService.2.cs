/*
 * Declares asynchronous BizTalk discovery queries. The first lists active environments, and the
 * others are keyed by a log agent value id: a search for applications by term with take and skip
 * paging, and recommendations or a topology graph for one named application. Runtime evidence
 * bounds are optional, and each call accepts a cancellation token.
 */
using Gallerel.Libraries.Model.Config.BizTalk;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services
{
    public interface IBizTalkDiscoveryService
    {
        Task<List<BizTalkDiscoveryEnvironmentDto>> GetActiveEnvironmentsAsync(CancellationToken ct = default);
        Task<List<BizTalkDiscoveryApplicationDto>> GetApplicationsAsync(long logAgentValueId, string term, int take, int skip, CancellationToken ct = default);
        Task<List<BizTalkDiscoveryRecommendationDto>> GetRecommendationsAsync(long logAgentValueId, string applicationName, BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds = null, CancellationToken ct = default);
        Task<BizTalkTopologyGraphDto> BuildTopologyGraphAsync(long logAgentValueId, string applicationName, bool includeReferencedApplications, BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds = null, bool includeRuntimeEvidence = true, CancellationToken ct = default);
    }
}
