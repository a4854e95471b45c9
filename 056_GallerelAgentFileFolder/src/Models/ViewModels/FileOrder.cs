namespace Gallerel.Agent.FileFolder.Models.ViewModels;

/// <summary>
/// Defines the order in which files are displayed or processed.
/// </summary>
public enum FileOrder
{
	/// <summary>
	/// Ascending order (e.g. oldest first).
	/// </summary>
	ASC,

	/// <summary>
	/// Descending order (e.g. newest first).
	/// </summary>
	DESC,
	// The name FilesDetailsViewModel uses.
	ByModifiedDateDescending = DESC
}
