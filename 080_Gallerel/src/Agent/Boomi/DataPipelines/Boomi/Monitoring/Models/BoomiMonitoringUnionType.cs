using Gallerel.Agent.Boomi.Models.Boomi;

namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;

/// <summary>
/// Represents a monitoring type for Boomi platform integration.
/// </summary>
public class BoomiMonitoringUnionType
{
    /// <summary>
    /// Gets or sets the type of Boomi resource being monitored (e.g., Atom, Process, Molecule).
    /// </summary>
    public SourceType ResourceType { get; set; }

	/// <summary>
	/// Gets or sets the unique identifier of the Boomi account.
	/// </summary>
	public string? AccountId { get; set; }

	/// <summary>
	/// Gets or sets the name of the Boomi account.
	/// </summary>
	public string? AccountName { get; set; }

	/// <summary>
	/// Gets or sets the resource identifier for deletion operations.
	/// </summary>
	public string? ResourceId { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this resource has been deleted.
	/// </summary>
	public bool Delete { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the initial data collection is complete.
	/// </summary>
	public bool InitialCollectionComplete { get; set; }

	/// <summary>
	/// Gets or sets the Boomi Atom data.
	/// </summary>
	public Atom? Atom { get; set; }

	/// <summary>
	/// Gets or sets the Boomi Molecule data.
	/// </summary>
	public MoleculeCluster? Molecule { get; set; }

	/// <summary>
	/// Gets or sets the Boomi Process schedule status data for monitoring.
	/// </summary>
	public ProcessScheduleStatus? ProcessScheduleStatus { get; set; }

	/// <summary>
	/// Gets or sets the name of the Process schedule.
	/// </summary>
	public string? ProcessName { get; set; }

	/// <summary>
	/// Gets or sets the name of the Atom where the Process is scheduled.
	/// </summary>
	public string? AtomName { get; set; }

	/// <summary>
	/// Gets or sets the name of the environment where the Process Atom is located.
	/// </summary>
	public string? EnvironmentName { get; set; }

	/// <summary>
	/// Gets or sets the full folder path of the Process as displayed in Boomi (e.g., /Test/Library).
	/// </summary>
	public string? FolderFullPath { get; set; }

	/// <summary>
	/// Gets or sets the list of in-process execution records for threshold evaluation.
	/// </summary>
	public List<ExecutionRecord>? InProcessExecutions { get; set; }

	/// <summary>
	/// Gets or sets the most recent failed execution record for diagnostic purposes (backfill optimization).
	/// </summary>
	[Obsolete("Use ProcessFailedExecution instead for process-level aggregation")]
	public ExecutionRecord? ExecutionRecord { get; set; }

	/// <summary>
	/// Gets or sets the aggregated Process execution data (counts and timespan tracking).
	/// </summary>
	public ProcessExecutionData? ProcessExecutionData { get; set; }

	/// <summary>
	/// Gets or sets the Boomi Environment data.
	/// </summary>
	public BoomiEnvironment? Environment { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the environment has attached Atoms.
	/// </summary>
	public bool HasAttachedAtoms { get; set; }

	/// <summary>
	/// Gets or sets the Boomi Account data.
	/// </summary>
	public Account? Account { get; set; }

	/// <summary>
	/// Gets or sets the Boomi Deployed Expired Certificate data.
	/// </summary>
	public DeployedExpiredCertificate? Certificate { get; set; }

	/// <summary>
	/// Gets or sets collected API errors that occurred during resource monitoring.
	/// Used to populate Gallerel.LogText when some (but not all) API calls failed.
	/// </summary>
	public List<string>? ApiErrors { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this message represents an orphaned certificate configuration
	/// (a certificate name in configuration that was not found via the Boomi API).
	/// </summary>
	public bool IsOrphanedCertificateConfig { get; set; }

	/// <summary>
	/// Gets or sets the orphaned certificate configuration (account name and certificate name).
	/// The string tuple is (AccountName, CertificateName).
	/// </summary>
	public (string AccountName, string CertificateName)? OrphanedCertificateConfig { get; set; }
}
