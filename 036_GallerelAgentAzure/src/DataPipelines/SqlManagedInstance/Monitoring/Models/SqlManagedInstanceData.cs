/*
 * Carries SQL Managed Instance monitoring results from collection to processing. A
 * SqlManagedInstanceMonitoringUnionType message is one of three kinds, chosen by its flags: a
 * completion marker, a delete list or a batch of instances to evaluate. Each
 * SqlManagedInstanceData holds one instance's identity, state and measurements, together with the
 * limits used to judge them; a limit of zero turns that check off.
 */
namespace Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring.Models;

public class SqlManagedInstanceMonitoringUnionType
{
    /// <summary>
    /// The processor tests this flag before Delete, so when it is set the message only marks the
    /// initial collection as done.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }
    /// <summary>
    /// Starts empty, so a message without instances evaluates or deletes nothing.
    /// </summary>
    public List<SqlManagedInstanceData> Instances { get; set; } = [];
    /// <summary>
    /// For delete messages, only Name, ResourceGroup and SubscriptionDisplayName of each instance
    /// are read.
    /// </summary>
    public bool Delete { get; set; }
}

public class SqlManagedInstanceData
{
    /// <summary>
    /// Name, together with the text built from SubscriptionDisplayName and ResourceGroup, is what
    /// stored resources are matched on for both update and delete.
    /// </summary>
    public required string Name { get; set; }
    public required string ResourceGroup { get; set; }
    public string? SubscriptionDisplayName { get; set; }
    /// <summary>
    /// Stopped, Starting and Stopping end evaluation early whatever EvaluateInstanceState says, and
    /// the matching ignores case.
    /// </summary>
    public string? State { get; set; }
    /// <summary>
    /// A storage percent needs both sizes, with reserved above zero; without it the status ends as
    /// Unavailable unless an error is found.
    /// </summary>
    public double? ReservedStorageMb { get; set; }
    public double? UsedStorageMb { get; set; }
    /// <summary>
    /// Storage percent limits: zero or less disables each one, and a value at or above the limit
    /// triggers it.
    /// </summary>
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }

    /// <summary>
    /// When <see langword="true"/>, the instance state and provisioning state are evaluated.
    /// </summary>
    public bool EvaluateInstanceState { get; set; }

    /// <summary>
    /// The provisioning state of the instance (for example Succeeded, Updating or Failed).
    /// </summary>
    public string? ProvisioningState { get; set; }

    /// <summary>
    /// The space used in megabytes measured at the start of the growth lookback period; <see langword="null"/> when no measurement is available.
    /// </summary>
    public double? PreviousUsedStorageMb { get; set; }

    /// <summary>
    /// The number of days used to calculate the average growth.
    /// </summary>
    public int GrowthLookbackDays { get; set; }

    /// <summary>
    /// The number of days until full that triggers a status warning; 0 if not configured.
    /// </summary>
    public int DaysUntilFullWarningLimit { get; set; }

    /// <summary>
    /// The number of days until full that triggers a status error; 0 if not configured.
    /// </summary>
    public int DaysUntilFullErrorLimit { get; set; }

    /// <summary>
    /// The number of minutes of metric history used to calculate the average CPU and worker usage.
    /// </summary>
    public int MetricTimeWindowMinutes { get; set; }

    /// <summary>
    /// The average vCore utilization percentage; <see langword="null"/> when no samples are available.
    /// </summary>
    public double? AverageCpuPercent { get; set; }

    /// <summary>
    /// The CPU usage percentage that triggers a status warning; 0 if not configured.
    /// </summary>
    public int CpuWarningLimit { get; set; }

    /// <summary>
    /// The CPU usage percentage that triggers a status error; 0 if not configured.
    /// </summary>
    public int CpuErrorLimit { get; set; }

    /// <summary>
    /// The average worker utilization percentage; <see langword="null"/> when no samples are available.
    /// </summary>
    public double? AverageWorkersPercent { get; set; }

    /// <summary>
    /// The worker usage percentage that triggers a status warning; 0 if not configured.
    /// </summary>
    public int WorkersWarningLimit { get; set; }

    /// <summary>
    /// The worker usage percentage that triggers a status error; 0 if not configured.
    /// </summary>
    public int WorkersErrorLimit { get; set; }

    /// <summary>
    /// The availability state reported by Azure Resource Health for the instance (for example Available, Degraded or Unavailable).
    /// </summary>
    public string? AvailabilityState { get; set; }

    /// <summary>
    /// The summary text reported by Azure Resource Health for the instance.
    /// </summary>
    public string? AvailabilitySummary { get; set; }

    /// <summary>
    /// When <see langword="true"/>, the instance name was specifically configured but no instance with that name was found.
    /// </summary>
    public bool IsSpecificInstanceNotFound { get; set; }

    /// <summary>
    /// The databases whose status is not online; key is the database name, value is the database status (for example Restoring, Recovering, Offline or Suspect).
    /// </summary>
    public Dictionary<string, string> DatabasesNotOnline { get; set; } = [];
}
