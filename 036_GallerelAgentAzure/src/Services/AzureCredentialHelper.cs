using Azure.Core;
using Azure.Identity;
using Azure.Monitor.Query;
using Azure.ResourceManager;

using Gallerel.Agent.Azure.Settings;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Builds the agent's Azure sign-in credentials and Resource Manager clients. The sign-in
/// (Settings:Monitoring:AuthorityHost) and management (Settings:Monitoring:ManagementEndpoint)
/// addresses are read from the settings on each call; blank means public Azure.
/// </summary>
public static class AzureCredentialHelper
{
    private static IOptionsMonitor<AgentSettingsModel>? _settings;

    /// <summary>Reads the addresses from these settings from now on (the start hands them in).</summary>
    public static void UseSettings(IOptionsMonitor<AgentSettingsModel> settings) => _settings = settings;

    private static string? AuthorityHost => _settings?.CurrentValue.Monitoring?.AuthorityHost;

    private static string? ManagementEndpoint => _settings?.CurrentValue.Monitoring?.ManagementEndpoint;

    /// <summary>A client-secret credential for the App Registration, signing in at the configured authority.</summary>
    public static ClientSecretCredential CreateCredential(string tenantId, string clientId, string clientSecret) =>
        string.IsNullOrWhiteSpace(AuthorityHost)
            ? new ClientSecretCredential(tenantId, clientId, clientSecret)
            : new ClientSecretCredential(tenantId, clientId, clientSecret, new ClientSecretCredentialOptions { AuthorityHost = new Uri(AuthorityHost), DisableInstanceDiscovery = true });

    /// <summary>The subscription's App Registration credential.</summary>
    public static Task<TokenCredential> GetCredentialAsync(SubscriptionSettings subscription, ILogger logger)
    {
        logger.LogDebug("Creating the credential of tenant {TenantId} for subscription {SubscriptionId}", subscription.TenantId, subscription.SubscriptionId);
        return Task.FromResult<TokenCredential>(CreateCredential(subscription.TenantId, subscription.ClientId, subscription.ClientSecret));
    }

    /// <summary>A Resource Manager client at the configured management address.</summary>
    public static ArmClient CreateArmClient(TokenCredential credential) =>
        string.IsNullOrWhiteSpace(ManagementEndpoint)
            ? new ArmClient(credential)
            : new ArmClient(credential, null, new ArmClientOptions { Environment = new ArmEnvironment(new Uri(ManagementEndpoint), ArmEnvironment.AzurePublicCloud.Audience) });

    /// <summary>An Azure Monitor metrics client at the configured management address.</summary>
    public static MetricsQueryClient CreateMetricsClient(TokenCredential credential) =>
        string.IsNullOrWhiteSpace(ManagementEndpoint)
            ? new MetricsQueryClient(credential)
            : new MetricsQueryClient(new Uri(ManagementEndpoint), credential, new MetricsQueryClientOptions { Audience = new MetricsQueryAudience(ArmEnvironment.AzurePublicCloud.Audience) });
}
