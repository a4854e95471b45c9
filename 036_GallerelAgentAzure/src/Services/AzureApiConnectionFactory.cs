/*
 * Builds Azure API connections from a tenant, client and secret, then takes the outbound proxy,
 * management endpoint and authority host from the agent's monitoring settings.
 * CreateForSubscription only passes a subscription's stored credentials on to Create.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;

namespace Gallerel.Agent.Azure.Services;

public class AzureApiConnectionFactory : IAzureApiConnectionFactory
{
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;

    public AzureApiConnectionFactory(IOptionsMonitor<AgentSettingsModel> settings)
    {
        _settings = settings;
    }

    public IAzureApiConnection Create(string tenantId, string clientId, string clientSecret)
    {
        // CurrentValue is read on every call, so after a settings reload only connections created
        // from then on pick up the new proxy and addresses.
        var monitoring = _settings.CurrentValue.Monitoring;
        var connection = new AzureApiConnection(tenantId, clientId, clientSecret)
        {
            Proxy = OutboundProxy.Create(monitoring.Proxy)
        };

        // The management and sign-in addresses of the settings; blank keeps public Azure.
        if (!string.IsNullOrWhiteSpace(monitoring.ManagementEndpoint))
        {
            connection.ManagementEndpoint = monitoring.ManagementEndpoint;
        }

        if (!string.IsNullOrWhiteSpace(monitoring.AuthorityHost))
        {
            connection.AuthorityHost = monitoring.AuthorityHost;
        }

        return connection;
    }

    public IAzureApiConnection CreateForSubscription(SubscriptionSettings subscription)
    {
        return Create(subscription.TenantId, subscription.ClientId, subscription.ClientSecret);
    }
}
