/*
 * Declares the BizTalk tool surface the MCP server exposes: a capability check, environment
 * listing, application and artifact browsing, composed explanations, activity summaries, C4
 * diagram generation, dependency analysis and migration assessment. Every method except
 * GetCapabilityStatusAsync and ListEnvironmentsAsync takes a nullable logAgentValueId, so the
 * caller may name an environment or leave it out. Every method except GetCapabilityStatusAsync
 * returns Task<object>, so the result shape is set by the implementation and not by this contract.
 * Paged methods take take and skip as plain ints, with no range set at this level.
 */
namespace Gallerel.Core.McpServer.Abstractions;

using Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Read-only BizTalk configuration tool surface exposed via MCP.
/// Provides composed discovery helpers (ExplainBizTalkBindings) and
/// raw artifact listing.
/// </summary>
public interface IBizTalkToolService
{
    /// <summary>Returns BizTalk credential status for the resolved environment.</summary>
    Task<BizTalkCapabilityStatusDto> GetCapabilityStatusAsync(string domainUserName, CancellationToken ct = default);

    /// <summary>Returns normalized BizTalk environments derived from monitor log agents.</summary>
    Task<object> ListEnvironmentsAsync(CancellationToken ct = default);

    /// <summary>Lists BizTalk applications.</summary>
    Task<object> ListBizTalkApplicationsAsync(long? logAgentValueId, int take, int skip, CancellationToken ct = default);

    /// <summary>
    /// Same paging parameters as the list method above, narrowed by a search term.
    /// </summary>
    Task<object> SearchBizTalkApplicationsAsync(long? logAgentValueId, string term, int take, int skip, CancellationToken ct = default);
    /// <summary>
    /// Takes a single application name and no paging, so it yields one overview rather than a page.
    /// </summary>
    Task<object> GetBizTalkApplicationOverviewAsync(long? logAgentValueId, string applicationName, CancellationToken ct = default);

    /// <summary>
    /// These two take only the environment, with no application name or paging.
    /// </summary>
    Task<object> GetBizTalkEndPointsAsync(long? logAgentValueId, CancellationToken ct = default);
    Task<object> GetBizTalkMessageTypesAsync(long? logAgentValueId, CancellationToken ct = default);

    /// <summary>
    /// This and the next eight list methods share one parameter order: application name,
    /// environment, whether artifacts of referenced applications are included, then take and skip.
    /// </summary>
    Task<object> ListBizTalkReceivePortsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<object> ListBizTalkReceiveLocationsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<object> ListBizTalkSendPortsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<object> ListBizTalkSendPortGroupsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<object> ListBizTalkOrchestrationsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<object> ListBizTalkMapsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<object> ListBizTalkSchemasAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<object> ListBizTalkPipelinesAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<object> ListBizTalkAssembliesAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    /// <summary>
    /// artifactType is a free string, so an unknown type is not caught at compile time; this and
    /// the status method below take the same four identifying values.
    /// </summary>
    Task<object> GetBizTalkArtifactDetailsAsync(string applicationName, string artifactType, string artifactName, long? logAgentValueId, CancellationToken ct = default);
    Task<object> GetBizTalkArtifactStatusAsync(string applicationName, string artifactType, string artifactName, long? logAgentValueId, CancellationToken ct = default);

    /// <summary>Explains the bindings of the named application.</summary>
    Task<object> ExplainBizTalkBindingsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, CancellationToken ct = default);

    /// <summary>
    /// Takes two switches: one for referenced applications and one for including runtime signals.
    /// </summary>
    Task<object> ExplainBizTalkApplicationAsync(
        string applicationName,
        long? logAgentValueId,
        bool includeReferencedApplications,
        bool includeRuntimeSignals,
        CancellationToken ct = default);

    /// <summary>
    /// Has no referenced-applications switch or paging, unlike the artifact list methods.
    /// </summary>
    Task<object> FindPossiblyDeadBizTalkPortsAsync(string applicationName, long? logAgentValueId, CancellationToken ct = default);

    /// <summary>Summarizes DTA activity (service instances, active ports, message types) per application.</summary>
    Task<object> GetBizTalkApplicationActivitySummaryAsync(string applicationName, long? logAgentValueId, CancellationToken ct = default);

    Task<object> GetBizTalkMessageTypeUsageAsync(string applicationName, long? logAgentValueId, CancellationToken ct = default);

    /// <summary>
    /// fromDate and toDate are both optional, so the window may be open at either end; serviceName
    /// and messageType have no defaults and must be passed.
    /// </summary>
    Task<object> BuildBizTalkFollowUpLogQueryAsync(
        string applicationName,
        string serviceName,
        string messageType,
        DateTime? fromDate,
        DateTime? toDate,
        long? logAgentValueId,
        CancellationToken ct = default);

    Task<object> RecommendBizTalkC4DiagramsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, CancellationToken ct = default);

    Task<object> GenerateBizTalkC4ContextDiagramAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, CancellationToken ct = default);

    Task<object> GenerateBizTalkC4ContainerDiagramAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, CancellationToken ct = default);

    /// <summary>
    /// Only the component diagram takes an optional serviceName, defaulting to null.
    /// </summary>
    Task<object> GenerateBizTalkC4ComponentDiagramAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, string? serviceName = null, CancellationToken ct = default);

    /// <summary>
    /// mode defaults to HappyPathSummary when the caller omits it.
    /// </summary>
    Task<object> GenerateBizTalkC4DynamicDiagramAsync(
        string applicationName,
        long? logAgentValueId,
        bool includeReferencedApplications,
        BizTalkDynamicDiagramMode mode = BizTalkDynamicDiagramMode.HappyPathSummary,
        CancellationToken ct = default);

    /// <summary>
    /// dynamicMode has the same HappyPathSummary default as the single dynamic diagram method.
    /// </summary>
    Task<object> GenerateBizTalkC4DiagramBundleAsync(
        string applicationName,
        long? logAgentValueId,
        bool includeReferencedApplications,
        BizTalkDynamicDiagramMode dynamicMode = BizTalkDynamicDiagramMode.HappyPathSummary,
        CancellationToken ct = default);

    /// <summary>
    /// This method and the shared-resources one below take no referenced-applications switch.
    /// </summary>
    Task<object> GetBizTalkApplicationDependenciesAsync(
        string applicationName,
        long? logAgentValueId,
        CancellationToken ct = default);

    Task<object> FindBizTalkSharedResourcesAsync(
        string applicationName,
        long? logAgentValueId,
        CancellationToken ct = default);

    /// <summary>
    /// targetPlatform is an unchecked string here.
    /// </summary>
    Task<object> AssessBizTalkMigrationComplexityAsync(
        string applicationName,
        string targetPlatform,
        long? logAgentValueId,
        CancellationToken ct = default);

    /// <summary>
    /// Takes an environmentName string as well as the nullable logAgentValueId, ahead of
    /// targetPlatform.
    /// </summary>
    Task<object> BuildBizTalkMigrationWorklistAsync(
        string applicationName,
        string environmentName,
        string targetPlatform,
        long? logAgentValueId,
        CancellationToken ct = default);
}
