/*
 * Declares migration assessment for one application in one BizTalk environment. The complexity
 * assessment and the worklist take the same inputs, including an optional target platform and an
 * optional log-agent source id. The dependency and shared-resource lookups need only the
 * environment and the application name.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>Assesses a BizTalk application for Azure Integration Services migration feasibility.</summary>
public interface IBizTalkMigrationAssessmentService
{
    Task<BizTalkMigrationComplexityAssessmentDto> AssessComplexityAsync(BizTalkEnvironmentRecord environment, string applicationName, string? targetPlatform, int? logAgentSourceId, CancellationToken ct = default);
    Task<BizTalkApplicationDependencyDto> GetApplicationDependenciesAsync(BizTalkEnvironmentRecord environment, string applicationName, CancellationToken ct = default);
    Task<List<BizTalkSharedResourceDto>> FindSharedResourcesAsync(BizTalkEnvironmentRecord environment, string applicationName, CancellationToken ct = default);
    Task<BizTalkMigrationWorklistDto> BuildMigrationWorklistAsync(BizTalkEnvironmentRecord environment, string applicationName, string? targetPlatform, int? logAgentSourceId, CancellationToken ct = default);
}
