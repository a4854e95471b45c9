namespace Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;

using Gallerel.Agent.PickupService.Settings;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Represents the configuration settings for processing files from a specified source.
/// </summary>
/// <remarks>
/// Use this class to define how files are read, filtered, validated, and managed after processing.
/// All properties have default values and can be customized as needed for your environment.
/// For sensitive values such as passwords, consider using secure storage mechanisms.
/// </remarks>
public class FileConfig : LogSourceConfig
{
    /// <summary>
    /// Folder to get files from.
    /// </summary>
    /// <remarks>
    /// This property is required. If not set, the configuration is considered invalid.
    /// </remarks>
    [Required]
    [MinLength(1)]
    public string Folder { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether empty files should be automatically removed after processing.
    /// </summary>
    public bool RemoveEmptyFiles { get; set; }

    /// <summary>
    /// Gets or sets the folder where failed files will be moved.
    /// </summary>
    /// <remarks>
    /// Use this property to specify a backup location for files that fail processing.
    /// </remarks>
    public string BackoutFolder { get; set; } = string.Empty;

    /// <summary>
    /// Get/Set Filter to apply when looking for files.
    /// </summary>
    /// <remarks>The default value is "*.log". You can specify multiple filters separated by commas;
    /// file labels are optional and may be added to help identify each filter. For example:
    /// "*.txt,Orders=*.ord,Invoices=*.inv".</remarks>
    public string Filter { get; set; } = "*.log";

    /// <summary>
    /// Gets or sets a value indicating whether subfolders should be included when searching for files.
    /// </summary>
    public bool IncludeChildFolders { get; set; }

    /// <summary>
    /// Gets an array of child folders to be excluded.
    /// </summary>
    public List<ExcludeChildFolder> ExcludeChildFolders { get; set; } = [];

    /// <summary>
    /// Gets or sets the minimum file size, in megabytes, that identifies a file as large.
    /// </summary>
    public int LargeFileThresholdMegabytes { get; set; } = 1;

    /// <summary>
    /// Gets or sets the number of seconds a large in-process file must remain unchanged before it is picked up.
    /// </summary>
    public int LargeFileQuietPeriodSeconds { get; set; } = 5;
}

/// <summary>
/// Reference to a child folder name to be excluded.
/// </summary>
public class ExcludeChildFolder
{
    /// <summary>
    /// Name of child folder.
    /// </summary>
    [Required]
    [MinLength(1)]
    public string? Name { get; set; }
}
