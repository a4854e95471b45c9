namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>Reads the BizTalk environment registry ("BizTalk Administration / Environments").</summary>
/// <remarks>
/// <para>
/// Registration of an environment in this registry is the hard gate for all BizTalk tools.
/// No tool may open a BizTalk SQL connection without an active environment record.
/// </para>
/// </remarks>
public interface IBizTalkCapabilityDiscoveryService
{
    /// <summary>Returns all environment records marked <c>active=true</c>.</summary>
    Task<List<BizTalkEnvironmentRecord>> DiscoverActiveEnvironmentsAsync(CancellationToken ct = default);

    /// <summary>Returns all environment records including inactive ones (for management UI use).</summary>
    Task<List<BizTalkEnvironmentRawRecord>> DiscoverAllEnvironmentsAsync(CancellationToken ct = default);
}
