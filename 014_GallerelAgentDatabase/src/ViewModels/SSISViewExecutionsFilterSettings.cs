using ExecutionStatus = Gallerel.Agent.Database.Services.SSISExecutionStatus;

namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// Represents the filter settings for viewing SSIS executions.
/// </summary>
public class SSISViewExecutionsFilterSettings
{	/// <summary>
	/// Initializes a new instance of the <see cref="SSISViewExecutionsFilterSettings"/> class.
	/// </summary>
	public SSISViewExecutionsFilterSettings()
	{
		this.DateTimeFrom = null;
		this.DateTimeTo = null;
		// Filtering starts on page 1 with every filter cleared, and null means the filter is not
		// applied.
		this.Page = 1;
		this.MachineName = null;
		this.PackageName = null;
		this.Status = null;
	}

	/// <summary>
	/// Gets or sets the machine name.
	/// </summary>
	public string MachineName { get; set; }

	/// <summary>
	/// Gets or sets the package name.
	/// </summary>
	public string PackageName { get; set; }

	/// <summary>
	/// Gets or sets the execution status.
	/// </summary>
	public ExecutionStatus? Status { get; set; }

	/// <summary>
	/// Gets or sets the date and time from for filtering.
	/// </summary>
	public DateTime? DateTimeFrom { get; set; }

	/// <summary>
	/// Gets or sets the date and time to for filtering.
	/// </summary>
	public DateTime? DateTimeTo { get; set; }

	/// <summary>
	/// Gets or sets the page number.
	/// </summary>
	public int Page { get; set; }
} 
