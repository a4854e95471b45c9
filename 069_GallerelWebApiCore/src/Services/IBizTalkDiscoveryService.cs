/*
 * Declares BizTalk discovery as a chain of lookups keyed by a log agent value id. Active
 * environments come first, then their applications, then per-application recommendations and a
 * topology graph.
 */
namespace Gallerel.WebAPICore.Services;

using Gallerel.WebApiCore.ApiControllers.Dtos;

/// <summary>
/// Discovery of BizTalk environments, applications, recommendations and topology.
/// </summary>
public interface IBizTalkDiscoveryService
{
    Task<List<BizTalkDiscoveryEnvironmentDto>> GetActiveEnvironmentsAsync(CancellationToken ct = default);
    Task<List<BizTalkDiscoveryApplicationDto>> GetApplicationsAsync(
        long logAgentValueId, string term, int take, int skip, CancellationToken ct = default);
    Task<List<BizTalkDiscoveryRecommendationDto>> GetRecommendationsAsync(
        long logAgentValueId, string applicationName, BizTalkRuntimeEvidenceBounds? runtimeEvidenceBounds = null, bool includeRuntimeEvidence = false, CancellationToken ct = default);

    /// <summary>
    /// Runtime evidence defaults to on here but to off in GetRecommendationsAsync. A caller that
    /// wants the same evidence from both must pass includeRuntimeEvidence explicitly to one of
    /// them.
    /// </summary>
    Task<BizTalkTopologyGraphDto> BuildTopologyGraphAsync(
        long logAgentValueId, string applicationName, bool includeReferencedApplications,
        BizTalkRuntimeEvidenceBounds? runtimeEvidenceBounds = null, bool includeRuntimeEvidence = true, CancellationToken ct = default);
}
