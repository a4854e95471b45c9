using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Evaluates whether a BizTalk environment is available for the current request.
/// </summary>
public interface IBizTalkAvailabilityGuard
{
    /// <summary>
    /// Checks availability for the named domain user. It returns a result object rather than a
    /// bool, so the reason for denial can travel with it.
    /// </summary>
    Task<BizTalkAvailabilityResult> CheckAvailabilityAsync(string domainUserName, CancellationToken ct = default);

    /// <summary>
    /// Takes no user argument, so the answer depends only on the feature flag and not on who is
    /// calling.
    /// </summary>
    Task<bool> IsFeatureFlagEnabledAsync(CancellationToken ct = default);
}
