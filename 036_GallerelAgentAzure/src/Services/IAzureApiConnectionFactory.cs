using Gallerel.Libraries.Azure.Connections.Interfaces;

namespace Gallerel.Agent.Azure.Services;

using Gallerel.Agent.Azure.Settings;

/// <summary>
/// Factory for creating Azure API connections.
/// </summary>
public interface IAzureApiConnectionFactory
{
    /// <summary>
    /// Creates an Azure API connection for generic operations with the specified credentials.
    /// </summary>
    /// <param name="tenantId">The Azure AD tenant ID.</param>
    /// <param name="clientId">The Azure AD client ID.</param>
    /// <param name="clientSecret">The Azure AD client secret.</param>
    /// <returns>An initialized Azure API connection.</returns>
    IAzureApiConnection Create(string tenantId, string clientId, string clientSecret);

    /// <summary>
    /// Creates an Azure API connection for a specific subscription using subscription credentials.
    /// In multi-subscription mode, creates a dedicated client for the subscription.
    /// In single-subscription mode, uses the shared client.
    /// </summary>
    /// <param name="subscription">Subscription with specific credentials.</param>
    /// <returns>An initialized Azure API connection for the specified subscription.</returns>
    IAzureApiConnection CreateForSubscription(SubscriptionSettings subscription);
}
