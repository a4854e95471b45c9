using System.Collections.Generic;

using Gallerel.Agent.Core;

namespace Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// Source configuration for File.
/// </summary>
public class FileSourceConfig : LogSourceConfig
{
    /// <summary>
    /// Remove File (<see langword="false"/> | <see langword="true"/>).
    /// </summary>
    /// <value>
    ///   <c>true</c> if [remove file]; otherwise, <c>false</c>.
    /// </value>
    public bool RemoveEmptyFiles
    {
        // Defaults to false, so this option stays off unless the settings turn it on.
        get; set;
    }

    /// <summary>
    /// Include Child Folders (<see langword="false"/> | <see langword="true"/>).
    /// </summary>
    /// <value>
    ///   <c>true</c> if [include child folders]; otherwise, <c>false</c>.
    /// </value>
    public bool IncludeChildFolders
    {
        // Defaults to false when the settings leave it out.
        get; set;
    }

    /// <summary>
    /// Folder.
    /// </summary>
    /// <value>
    /// The folder.
    /// </value>
    public string Folder { get; set; } = string.Empty;

    /// <summary>
    /// Backouit Folder.
    /// </summary>
    /// <value>
    /// The Backout folder.
    /// </value>
    public string BackoutFolder { get; set; } = string.Empty;

    /// <summary>
    /// Filter.
    /// </summary>
    /// <value>
    /// The filter.
    /// </value>
    public string Filter { get; set; } = "*.log";

    /// <summary>
    /// A list of Exclude Child folders.
    /// </summary>
    public List<ExcludeChildFolder> ExcludeChildFolders { get; set; } = [];
}
