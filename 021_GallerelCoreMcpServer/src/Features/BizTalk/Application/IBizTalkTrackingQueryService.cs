/*
 * Reads tracking data for one application in one environment: an activity summary, usage per
 * message type, and a runtime state returned as a plain string.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

public interface IBizTalkTrackingQueryService
{
    Task<DtaApplicationActivitySummaryDto> GetApplicationActivityAsync(BizTalkEnvironmentRecord environment, string applicationName, CancellationToken ct = default);
    Task<List<DtaMessageTypeUsageDto>> GetMessageTypeUsageAsync(BizTalkEnvironmentRecord environment, string applicationName, CancellationToken ct = default);
    Task<string> GetRuntimeStateAsync(BizTalkEnvironmentRecord environment, string applicationName, CancellationToken ct = default);
}
