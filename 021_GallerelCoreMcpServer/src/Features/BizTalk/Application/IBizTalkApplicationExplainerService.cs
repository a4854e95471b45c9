/*
 * Declares the contract for explaining one BizTalk application in a given environment and for
 * reporting its possibly dead ports.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Explains a BizTalk application and reports possibly dead ports.
/// </summary>
public interface IBizTalkApplicationExplainerService
{
    /// <summary>
    /// Two flags choose whether referenced applications and runtime signals are included;
    /// logAgentSourceId is nullable.
    /// </summary>
    Task<BizTalkApplicationExplanationDto> ExplainApplicationAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        bool includeRuntimeSignals,
        int? logAgentSourceId,
        CancellationToken ct = default);

    /// <summary>
    /// Takes the same environment, application name and optional log agent source as
    /// ExplainApplicationAsync.
    /// </summary>
    Task<DeadPortReportDto> FindDeadPortsAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        int? logAgentSourceId,
        CancellationToken ct = default);
}
