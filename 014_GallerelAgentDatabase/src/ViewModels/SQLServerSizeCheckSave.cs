using System.Text.Json.Serialization;

namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// View Model for saving settings on a Agent/Monitor Item of type SQLServerSizeCheck.
/// </summary>
public class SQLServerSizeCheckSave
{
	/// <summary>
	/// Gets or sets the warn size.
	/// </summary>
	[JsonPropertyName("warningSize")] 
	public int WarningSize { get; set; }
	
	/// <summary>
	/// Gets or sets the error size.
	/// </summary>
	[JsonPropertyName("errorSize")] 
	public int ErrorSize { get; set; }
	
	/// <summary>
	/// Gets or sets the warn size log.
	/// </summary>
	[JsonPropertyName("warningSizeLog")] 
	public int WarningSizeLog { get; set; }
	
	/// <summary>
	/// Gets or sets the error size log.
	/// </summary>
	[JsonPropertyName("errorSizeLog")] 
	public int ErrorSizeLog { get; set; }
	
	/// <summary>
	/// Gets or sets the Description.
	/// </summary>
	[JsonPropertyName("description")] 
	public string Description { get; set; }
}
