/*
 * Holds the settings for one Anypoint MQ queue, extending the shared log source settings.
 * UseConnectedApp decides which credential pair the HTTP client sends when polling: ClientId and
 * ClientSecret when true, Username and Password when false. IsEuPanel and RegionId choose the
 * regional host, and OrganizationId is sent as a request header. The two secret properties carry
 * the Protect attribute.
 */
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;

/// <summary>
/// Configuration for Anypoint MQ data source.
/// </summary>
public class AnypointMqConfiguration : LogSourceConfig
{
    /// <summary>
    /// Gets or sets a value indicating whether to use Connected App authentication.
    /// </summary>
    public bool UseConnectedApp { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this is an EU panel configuration.
    /// </summary>
    public bool IsEuPanel { get; set; }

    /// <summary>
    /// Gets or sets the Anypoint MQ username for authentication.
    /// </summary>
    public string Username { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Anypoint MQ password for authentication (protected setting).
    /// </summary>
    [Protect]
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// Multiplied by ten to give the maximum number of messages asked for in one poll. The default
    /// of 3 requests at most 30, and a value of 0 sends a maximum of 0.
    /// </summary>
    public int ActiveConsumers { get; set; } = 3;

    /// <summary>
    /// Gets or sets the Anypoint MQ environment name.
    /// </summary>
    public string Environment { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Anypoint MQ environment identifier.
    /// </summary>
    public string EnvironmentId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Anypoint MQ organization identifier.
    /// </summary>
    public string OrganizationId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Anypoint MQ region identifier (e.g., us-east-1, eu-west-1).
    /// </summary>
    public string RegionId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Anypoint MQ queue identifier.
    /// </summary>
    public string Queue { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Anypoint MQ dead letter queue identifier.
    /// </summary>
    public string DeadLetterQueue { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Anypoint MQ client ID for authentication.
    /// </summary>
    public string ClientId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Anypoint secret for authentication (protected setting).
    /// </summary>
    [Protect]
    public string ClientSecret { get; set; } = string.Empty;
}
