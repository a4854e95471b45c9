/*
 * Builds one application's topology graph; the flags add referenced applications and tracking
 * (DTA) edges.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

public interface IBizTalkTopologyBuilder
{
    Task<BizTalkTopologyGraph> BuildTopologyAsync(BizTalkEnvironmentRecord environment, string applicationName, bool includeReferencedApplications, bool includeDtaEdges, CancellationToken ct = default);
}
