namespace Gallerel.Agent.PickupService.ViewModels;

/// <summary>
/// Defines the configuration view model for Anypoint MQ, including environment, organization, region, queue, and client settings.
/// </summary>
public class AnyPointMqVm : LogSourceConfigVm
{
    /// <summary>
    /// Gets or sets the number of active message consumers.
    /// </summary>
    public int ActiveConsumers { get; set; }

    /// <summary>
    /// Gets or sets the username for authentication.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets the password for authentication.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Gets or sets the environment name.
    /// </summary>
    public string Environment { get; set; }

    /// <summary>
    /// Gets or sets the environment identifier.
    /// </summary>
    public string EnvironmentId { get; set; }

    /// <summary>
    /// Gets or sets the organization identifier.
    /// </summary>
    public string OrganizationId { get; set; }

    /// <summary>
    /// Gets or sets the region identifier.
    /// </summary>
    public string RegionId { get; set; }

    /// <summary>
    /// Gets or sets the queue name.
    /// </summary>
    public string Queue { get; set; }

    /// <summary>
    /// Gets or sets the dead letter queue name.
    /// </summary>
    public string DeadLetterQueue { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a connected app is used.
    /// </summary>
    public string UseConnectedApp { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the EU panel is used.
    /// </summary>
    public string IsEuPanel { get; set; }
}
