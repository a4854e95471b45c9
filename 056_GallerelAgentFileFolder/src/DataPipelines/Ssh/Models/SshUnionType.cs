using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;

/// <summary>
/// All members are init-only, so a snapshot cannot be reassigned after creation, though the Files
/// list itself can still be changed. Members marked required must be set in the object initializer
/// or the code does not compile.
/// </summary>
public sealed class SshUnionType
{
    // ==========================================
    // SGC Configuration (from Central Monitoring)
    // ==========================================

    public required Guid ConfigurationId { get; init; } // FileListConfigurationId from CM API
    public required string Name { get; init; } // Name shown in Logical Globe
    public required string Description { get; init; } // Endpoint description (shows "..." in LG)
    public required int ApplicationId { get; init; } // Application ID for Mapping with Logical Globe
    public required int CategoryId { get; init; } // Category ID from Central Monitoring
    public required string FolderPath { get; init; } // Remote folder path to monitor

    // ==========================================
    // SGC Thresholds
    // ==========================================
    public required TimeSpan WarningTimeSpan { get; init; } // SGC WarningTimeSpan
    public required TimeSpan ErrorTimeSpan { get; init; } // SGC ErrorTimeSpan
    public required bool CountEvaluationEnabled { get; init; } // SGC CountEvaluationEnabled
    public required int WarningCount { get; init; } // SGC WarningCount
    public required int ErrorCount { get; init; } // SGC ErrorCount

    // ==========================================
    // Explicit SGC Alert Messages Configuration
    // ==========================================
    public string? SuccessMessage { get; init; } // Optional custom success message (supports multi-line)
    /// <summary>
    /// These message members are nullable and not required, so they stay null when left out of the
    /// initializer.
    /// </summary>
    public string? WarningMessage { get; init; } // Required when CountEvaluationEnabled = false (supports multi-line)
    public string? ErrorMessage { get; init; } // Required (supports multi-line)

    // ==========================================
    // Collected Dynamic Items (part of SGC Table)
    // ==========================================
    public required List<SshFileItem> Files { get; init; } // Files found on remote server


    // ==========================================
    // Collection Metadata
    // ==========================================
    public required DateTime CollectionTime { get; init; } // When data was collected
    /// <summary>
    /// Optional members left unset keep their defaults: a zero duration, false flags and null error
    /// text.
    /// </summary>
    public TimeSpan CollectionDuration { get; init; } // How long collection took
    public bool CollectionFailed { get; init; } // Did collection fail?
    public bool IsConnectionError { get; init; } // Is this a connection error (use ErrorText directly)?
    public string? ErrorText { get; init; } // Error message if collection failed
    public bool IsScheduledButNotActive { get; init; } // Is this resource scheduled but outside active hours?

    // ==========================================
    // Runtime State
    // ==========================================
    public bool Delete { get; init; } // True if MonitorConfigurationDeleted=true in Configuration API
    public bool InitialCollectionComplete { get; init; } // False until first successful collection after startup

    // ==========================================
    // Filter Settings
    // ==========================================
    public bool ReturnAllFileNames { get; init; } // true = return all file names, false = only modified since last check
}
