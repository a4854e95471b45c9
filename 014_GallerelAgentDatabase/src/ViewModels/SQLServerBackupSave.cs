using System.Text.Json.Serialization;

namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// View Model for saving settings on a Agent/Monitor Item of type SQLServerBackup.
/// </summary>
public class SQLServerBackupSave
{
	/// <summary>
	/// Gets or sets the warn last create date.
	/// </summary>
	[JsonPropertyName("warningTimeSpan")] 
	public string WarningTimeSpan { get; set; }
	
	/// <summary>
	/// Gets or sets the error last create date.
	/// </summary>
	[JsonPropertyName("errorTimeSpan")] 
	public string ErrorTimeSpan { get; set; }
	
	/// <summary>
	/// Gets or sets the Description.
	/// </summary>
	[JsonPropertyName("description")] 
	public string Description { get; set; }
}
