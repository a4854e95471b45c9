using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;

/// <summary>
/// Configuration class for Azure Service Bus Queue integration.
/// This class defines all settings required to connect to and process messages from an Azure Service Bus Queue.
/// </summary>
/// <remarks>
/// Example configuration in appsettings.json:
/// <code>
/// {
///   "Settings": {
///     "LogSources": [
///       {
///         "Type": "ServiceBusQueue",
///         "HostName": "Leasing-Production",
///         "ConnectionString": "Endpoint=sb://XXXXXXX/;SharedAccessKeyName=pickupservice;SharedAccessKey=XXXXXXXXXXXXXXXXXX;EntityPath=XXXXXXXXXXXXXXXXX;",
///         "Queue": "Leasing-Production",
///         "BackoutQueue": "Leasing-Production-Backout",
///       }
///     ]
///   }
/// }
/// </code>
/// </remarks>
public class ServiceBusQueueConfiguration : LogSourceConfig
{
    /// <example>Leasing-Production</example>
    public string HostName { get; set; } = string.Empty!;

    /// <summary>
    /// Marked for protection because it carries the shared access key; keep this attribute when
    /// renaming or moving the property.
    /// </summary>
    [Protect]
    public string ConnectionString { get; set; } = string.Empty!;

    /// <example>Leasing-Production</example>
    public string Queue { get; set; } = string.Empty!;

    /// <example>Leasing-Production-Backout</example>
    public string BackoutQueue { get; set; } = string.Empty!;

    /// <summary>
    /// Application registration configuration for identifying the Pickup Service instance.
    /// </summary>
    public AppRegistrationConfiguration AppRegistration { get; set; } = new AppRegistrationConfiguration();
}
