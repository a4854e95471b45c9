namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Represents the base view model containing common settings and configurations
/// shared between <see cref="NonEventView"/> and <see cref="AckNackView"/> implementations.
/// </summary>
public abstract class BaseView : Interfaces.IBaseView, Interfaces.IIdentifiedConfiguration
{
  /// <summary>
  /// Gets or sets the authentication method used for secure communication.
  /// </summary>
  public AuthenticationType AuthenticationType { get; set; }

  /// <summary>
  /// Gets or sets the name of the broker event set, serving as a human-readable description.
  /// </summary>
  public string Description { get; set; } = default!;

  /// <summary>
  /// Gets or sets a value indicating whether the block of monitored messages are enabled.
  /// </summary>
  public bool Enabled { get; set; }

  /// <summary>
  /// Gets or sets the set of dates that the Gallerel NonEvents service will not monitor.
  /// </summary>
  public List<IgnoreDate> IgnoreDates { get; set; } = [];

  /// <summary>
  /// The time span in seconds between each search that the Gallerel Service performs.
  /// </summary>
  public int? IntervalInSeconds { get; set; }

  /// <summary>
  /// Gets or sets the impersonation settings for user or process impersonation during execution.
  /// </summary>
  public Impersonation Impersonation { get; set; } = default!;

  /// <summary>
  /// Gets or sets the OAuth settings for Entra Id / AD integration.
  /// </summary>
  public OAuthSettings OAuthSettings { get; set; } = default!;

  /// <summary>
  /// Gets or sets the unique identifier for the log view.
  /// </summary>
  [System.Text.Json.Serialization.JsonIgnore]
  public string LogViewId { get; set; } = default!;

  /// <summary>
  /// Gets or sets the unique name identifying the broker event set; it is done this way to make it simple to add new instances aka copy, rename & adapt.
  /// </summary>
  public string Name { get; set; } = default!;

  /// <summary>
  /// Gets or sets the configuration ID, more of an internal identifier since this class is used as an ViewModel in the Settings Web App.
  /// </summary>
  public Guid ConfigurationId { get; set; } = Guid.NewGuid();

  /// <summary>
  /// Gets or sets a port name (.NET supported) where this component will listen for messages; also used in the List View for Services.
  /// </summary>
  public string URI { get; set; } = default!;

  /// <summary>
  /// Gets or sets a value indicating whether the settings for this instance must be updated
  /// to Scheduling enabled = true or false, since we use the value from this config file.
  /// </summary>
  public bool SchedulingEnabled { get; set; }

  /// <summary>
  /// Changes to Ack/Nak configuration does NOT trigger a service restart and Save trigger.
  /// This also enables the classic Gallerel Ack/Nak evaluation logic in this instance. By default this interval
  /// evaluation is disabled and uses the new Expected Message Interval logic instead.
  /// </summary>
  public bool SuppressRestartAndSaveTrigger { get; set; }

  /// <summary>
  /// Gets or sets a list of schedule intervals.
  /// </summary>
  public List<ScheduleInterval> SchedulingIntervals { get; set; } = [];
}
