using System.Text.Json.Serialization;

namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// View Model for saving settings on a Monitor Item of type SqlServerJob.
/// </summary>
public class SqlServerJobSave
{
	/// <summary>
	/// Gets or sets the last clear date time in UTC.
	/// </summary>
	[JsonPropertyName("lastClearDateTimeUTC")]
	public string LastClearDateTimeUTC { get; set; }

	/// <summary>
	/// Gets or sets the description of the SQL Server job.
	/// </summary>
	[JsonPropertyName("Description")]
	public string Description { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the warning time span.
	/// </summary>
	[JsonPropertyName("WarningTimeSpan")]
	public string WarningTimeSpan { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the error time span.
	/// </summary>
	[JsonPropertyName("ErrorTimeSpan")]
	public string ErrorTimeSpan { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the warning duration time.
	/// </summary>
	[JsonPropertyName("DurationWarning")]
	public int DurationWarning { get; set; }

	/// <summary>
	/// Gets or sets the error duration time.
	/// </summary>
	[JsonPropertyName("DurationError")]
	public int DurationError { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the expected job state matches with if SQL Server job is enabled or not.
	/// </summary>
	[JsonPropertyName("ExpectedState")]
	public bool ExpectedState { get; set; }

	/// <summary>
	/// Gets or sets the number of allowed fails.
	/// </summary>
	[JsonPropertyName("NumberOfAllowedFails")]
	public int NumberOfAllowedFails { get; set; }
} 
