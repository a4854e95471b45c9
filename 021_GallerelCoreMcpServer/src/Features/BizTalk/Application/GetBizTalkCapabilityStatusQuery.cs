namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Application record returned by <c>gallerel_get_biztalk_capability_status</c>.
/// Contains the combined result of Gate 1 (feature flag), Gate 2 (admin),
/// and discovered BizTalk environments.
/// </summary>
/// <param name="IsAvailable">True when the BizTalk management tools are available to the caller.</param>
/// <param name="FeatureFlagEnabled">Whether the Configuration Agent flag is enabled.</param>
/// <param name="IsAdministrator">Whether the current user has the administrator role.</param>
/// <param name="DiscoveredEnvironments">BizTalk environments accessible to the caller.</param>
/// <param name="RequiresEnvironmentSelection">True when multiple environments are discovered and no environmentName was provided.</param>
/// <param name="Warnings">Non-fatal issues encountered during discovery.</param>
public record BizTalkCapabilityStatusDto(
    bool IsAvailable,
    bool FeatureFlagEnabled,
    bool IsAdministrator,
    List<BizTalkEnvironmentRecord> DiscoveredEnvironments,
    bool RequiresEnvironmentSelection,
    List<string> Warnings);

/// <summary>
/// Summary record for a single discovered BizTalk environment,
/// used when the caller must choose between multiple environments.
/// </summary>
/// <param name="LogAgentValueId">The numeric identifier for this BizTalk environment (resourceId for all management tools).</param>
/// <param name="LogAgentName">The raw log-agent name.</param>
/// <param name="EnvironmentDisplayName">The human-readable environment display name.</param>
public record BizTalkEnvironmentSummary(
    long LogAgentValueId,
    string LogAgentName,
    string EnvironmentDisplayName);
