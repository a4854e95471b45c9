using Azure.Messaging.ServiceBus;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;

namespace Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Helpers;

/// <summary>
/// Helper class to create ServiceBusClient instances based on configuration.
/// Supports both App Registration and Connection String authentication.
/// </summary>
internal static class ServiceBusClientHelper
{
    /// <summary>
    /// Creates a ServiceBusClient based on the configuration.
    /// Uses App Registration if UseAppRegistration is true, otherwise uses ConnectionString.
    /// </summary>
    /// <param name="cfg">The Service Bus queue configuration.</param>
    /// <param name="logger">Logger instance for debug logging.</param>
    /// <returns>A configured ServiceBusClient instance.</returns>
    public static ServiceBusClient CreateServiceBusClient(ServiceBusQueueConfiguration cfg, ILogger logger)
    {
        // Connection-string mode reads only ConnectionString. HostName and the app-registration
        // fields are not used on this path.
        if (!cfg.AppRegistration.UseAppRegistration)
        {
            // Use connection string authentication
            ArgumentException.ThrowIfNullOrWhiteSpace(cfg.ConnectionString, nameof(cfg.ConnectionString));
            return new ServiceBusClient(cfg.ConnectionString);
        }

        // Use HostName-based authentication with credentials
        return new ServiceBusClient(cfg.HostName, GetCredentials(cfg, logger));
    }

    private static Azure.Identity.ClientSecretCredential GetCredentials(ServiceBusQueueConfiguration cfg, ILogger logger)
    {
        // Only presence flags are logged, never the values, so the client secret stays out of the
        // logs. Logging runs before validation, so the flags are recorded even when a check below
        // throws.
        logger.LogDebug("AppRegistration present for config {ConfigId}. TenantId present: {TenantPresent}, HostName present: {HostName}, ClientId present: {ClientIdPresent}, ClientSecret present: {ClientSecretPresent}",
            cfg.ConfigurationId,
            !string.IsNullOrEmpty(cfg.AppRegistration?.TenantId),
            !string.IsNullOrEmpty(cfg.HostName),
            !string.IsNullOrEmpty(cfg.AppRegistration?.ClientId),
            !string.IsNullOrEmpty(cfg.AppRegistration?.ClientSecret));

        ArgumentNullException.ThrowIfNull(cfg, nameof(cfg));

        if (cfg.AppRegistration == null)
        {
            throw new InvalidOperationException("AppRegistration is null");
        }

        // Checks run in order and throw on the first null, empty or whitespace value, so each
        // attempt reports only one missing field.
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.AppRegistration.TenantId, nameof(cfg.AppRegistration.TenantId));
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.HostName, nameof(cfg.HostName));
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.AppRegistration.ClientId, nameof(cfg.AppRegistration.ClientId));
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.AppRegistration.ClientSecret, nameof(cfg.AppRegistration.ClientSecret));


        return new(cfg.AppRegistration.TenantId, cfg.AppRegistration.ClientId, cfg.AppRegistration.ClientSecret);
    }

    public static string? ExtractFullyQualifiedNamespace(string? connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString)) return null;
        // Azure Service Bus connection strings look like:
        // Endpoint=sb://<namespace>.servicebus.windows.net/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey=<key>
        var parts = connectionString.Split([';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var p in parts)
        {
            // The key match ignores case. The split has already trimmed each entry, but a space
            // before '=' is not accepted.
            if (p.StartsWith("Endpoint=", StringComparison.OrdinalIgnoreCase))
            {
                var endpoint = p["Endpoint=".Length..];
                if (endpoint.StartsWith("sb://", StringComparison.OrdinalIgnoreCase))
                {
                    // trim protocol
                    endpoint = endpoint["sb://".Length..].TrimEnd('/');
                    // endpoint now like <namespace>.servicebus.windows.net
                    if (endpoint.EndsWith(".servicebus.windows.net", StringComparison.OrdinalIgnoreCase))
                    {
                        var nsPart = endpoint[..endpoint.IndexOf(".servicebus.windows.net", StringComparison.OrdinalIgnoreCase)];
                        return nsPart;
                    }
                }
            }
        }
        return null;
    }
}
