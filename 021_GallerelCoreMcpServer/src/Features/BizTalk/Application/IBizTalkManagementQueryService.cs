/*
 * Declares the read-only queries over one BizTalk environment's management data. Every method
 * takes a BizTalkEnvironmentRecord, the same record type the capability discovery service returns
 * for active environments, and nearly all are scoped to one application by name. List methods page
 * with take and skip. The includeReferencedApplications flag widens a query from the named
 * application to the applications it references. GetReferencedApplicationNamesAsync returns those
 * referenced names as plain strings.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

public interface IBizTalkManagementQueryService
{
    /// <summary>
    /// Listing and searching applications are the only paged methods without an application name or
    /// includeReferencedApplications flag, because they run across the whole environment.
    /// </summary>
    Task<List<BizTalkApplicationSummaryDto>> ListApplicationsAsync(BizTalkEnvironmentRecord environment, int take, int skip, CancellationToken ct = default);
    Task<List<BizTalkApplicationSummaryDto>> SearchApplicationsAsync(BizTalkEnvironmentRecord environment, string term, int take, int skip, CancellationToken ct = default);
    Task<BizTalkApplicationOverviewDto> GetApplicationOverviewAsync(BizTalkEnvironmentRecord environment, string applicationName, CancellationToken ct = default);
    /// <summary>
    /// When includeReferencedApplications is true, the result can hold artifacts owned by
    /// referenced applications as well as by the named one; take and skip then page over that
    /// combined list.
    /// </summary>
    Task<List<BizTalkReceivePortDto>> ListReceivePortsAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<List<BizTalkReceiveLocationDto>> ListReceiveLocationsAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<List<BizTalkSendPortDto>> ListSendPortsAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    /// <summary>
    /// Unlike the other send-port queries, this one has no take or skip, so it returns every
    /// outbound map in scope at once.
    /// </summary>
    Task<List<BizTalkSendPortMapDto>> ListSendPortOutboundMapsAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, CancellationToken ct = default);
    Task<List<BizTalkSendPortGroupDto>> ListSendPortGroupsAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<List<BizTalkOrchestrationDto>> ListOrchestrationsAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<List<BizTalkMapDto>> ListMapsAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<List<BizTalkSchemaDto>> ListSchemasAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<List<BizTalkPipelineDto>> ListPipelinesAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    Task<List<BizTalkAssemblyDto>> ListAssembliesAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default);
    /// <summary>
    /// The artifact is selected by three strings (application, artifact type, artifact name), and
    /// the type is free text rather than an enum.
    /// </summary>
    Task<BizTalkArtifactDetailDto> GetArtifactDetailAsync(BizTalkEnvironmentRecord environment, string applicationName, string artifactType, string artifactName, CancellationToken ct = default);
    Task<BizTalkArtifactStatusDto> GetArtifactStatusAsync(BizTalkEnvironmentRecord environment, string applicationName, string artifactType, string artifactName, CancellationToken ct = default);
    Task<BizTalkBindingsExplanationDto> GetBindingsExplanationAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, CancellationToken ct = default);
    Task<List<string>> GetReferencedApplicationNamesAsync(BizTalkEnvironmentRecord environment, string applicationName, CancellationToken ct = default);
}
