namespace Gallerel.Agent.PickupService.Core.Config;

/// <summary>
/// Configuration for the file source
/// </summary>
public class FileSourceConfig: LogSourceConfig
{
    /// <summary>
    /// Gets or sets Folder, Monitor
    /// </summary>
    public string Folder { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets Default BackoutFolder
    /// </summary>
    public string BackoutFolder { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets Default Filter, Monitors .LOG files only
    /// </summary>
    public string Filter { get; set; } = "*.log";

    /// <summary>
    /// Gets or sets if we should remove empty files.
    /// </summary>
    public bool RemoveEmptyFiles { get; set; } = false;

    /// <summary>
    /// Gets or sets if we should include child folders from the Defined folder to monitor.
    /// </summary>
    public bool IncludeChildFolders { get; set; } = false;

    /// <summary>
    /// Gets childfolders to exclude.
    /// </summary>
    public List<ExcludeChildFolder> ExcludeChildFolders { get; set; } = new List<ExcludeChildFolder>();
}

/// <summary>
/// Name is non-nullable in type but may be null when binding leaves it unset.
/// </summary>
public class ExcludeChildFolder
{
#nullable disable
    public string Name { get; set; }
}
