namespace Gallerel.Agent.PickupService.ViewModels;

/// <summary>
/// Defines the configuration view model for the file system log source, including folder, backout, cleanup, and child folder settings.
/// </summary>
public class FilesVm : LogSourceConfigVm
{
    /// <summary>
    /// Gets or sets the folder to monitor.
    /// </summary>
    public string Folder { get; set; }

    /// <summary>
    /// Gets or sets the backout folder.
    /// </summary>
    public string BackoutFolder { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether empty files are removed.
    /// </summary>
    public string RemoveEmptyFiles { get; set; }

    /// <summary>
    /// Gets or sets whether files in child folders should be included when monitoring.
    /// </summary>
    public string IncludeChildFolders { get; set; }
}
