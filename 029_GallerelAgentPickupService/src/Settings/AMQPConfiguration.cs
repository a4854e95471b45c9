using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.Settings;

/// <summary>
/// Configuration settings for an AMQP message queue source in the log pipeline.
/// </summary>
public class AMQPConfiguration : LogSourceConfig
{
    /// <summary>
    /// Gets or sets the connection string for accessing the queue.
    /// </summary>
    [Protect]
    public string ConnectionString { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the username for authentication.
    /// </summary>
    public string Username { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the password for authentication.
    /// </summary>
    [Protect]
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the message queue.
    /// </summary>
    public string Queue { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the dead letter queue.
    /// </summary>
    public string DeadLetterQueue { get; set; } = string.Empty;
}
