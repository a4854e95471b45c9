using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.DataPipelines.SmbWindows.Models;

/// <summary>
/// Represents SMB/Windows folder monitoring data collected by the agent.
/// </summary>
public sealed class SmbWindowsUnionType
{
    /// <summary>
    /// The configuration ID for the SMB/Windows folder monitoring configuration.
    /// </summary>
    public required Guid ConfigurationId { get; init; }

    /// <summary>
    /// The name of the folder resource (from the configuration).
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The description of the folder resource (from the configuration).
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// The application ID for grouping resources.
    /// </summary>
    public required int ApplicationId { get; init; }

    /// <summary>
    /// The category ID for the resource.
    /// </summary>
    public required int CategoryId { get; init; }

    /// <summary>
    /// The UNC path or local path to the folder being monitored.
    /// </summary>
    public required string FolderPath { get; init; }

    /// <summary>
    /// Optional filter pattern for files (e.g. "*.xml").
    /// </summary>
    public string? Filter { get; init; }

    /// <summary>
    /// The warning time span for the folder monitoring.
    /// If the oldest file exceeds this age, a warning status will be triggered.
    /// </summary>
    public required TimeSpan WarningTimeSpan { get; init; }

    /// <summary>
    /// The error time span for the folder monitoring.
    /// If the oldest file exceeds this age, an error status will be triggered.
    /// </summary>
    public required TimeSpan ErrorTimeSpan { get; init; }

    /// <summary>
    /// Raw invalid warning time span value for troubleshooting.
    /// </summary>
    public string? InvalidWarningTimeSpanRaw { get; init; }

    /// <summary>
    /// Raw invalid error time span value for troubleshooting.
    /// </summary>
    public string? InvalidErrorTimeSpanRaw { get; init; }

    /// <summary>
    /// Whether count-based threshold evaluation is enabled.
    /// </summary>
    public required bool CountEvaluationEnabled { get; init; }

    /// <summary>
    /// Number of files that triggers a warning status when exceeded.
    /// </summary>
    public required int WarningCount { get; init; }

    /// <summary>
    /// Number of files that triggers an error status when exceeded.
    /// </summary>
    public required int ErrorCount { get; init; }

    /// <summary>
    /// Maximum number of file names to include in the log text when time threshold is exceeded.
    /// </summary>
    public int MaxFilesToList { get; init; } = 0;

    /// <summary>
    /// Custom success message.
    /// </summary>
    public string? SuccessMessage { get; init; }

    /// <summary>
    /// Custom warning message.
    /// </summary>
    public string? WarningMessage { get; init; }

    /// <summary>
    /// Custom error message.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// List of files found in the folder.
    /// </summary>
    public required List<SmbWindowsFileInfo> Files { get; init; }

    /// <summary>
    /// When collection occurred.
    /// </summary>
    public required DateTimeOffset CollectionTime { get; init; }

    /// <summary>
    /// How long collection took.
    /// </summary>
    public TimeSpan CollectionDuration { get; init; } = TimeSpan.Zero;

    /// <summary>
    /// Whether collection failed.
    /// </summary>
    public bool CollectionFailed { get; init; } = false;

    /// <summary>
    /// Error text if collection failed.
    /// </summary>
    public string? ErrorText { get; init; }

    /// <summary>
    /// Whether the error indicates a connection failure (network credentials issue).
    /// </summary>
    public bool IsConnectionError { get; init; }

    /// <summary>
    /// Whether the error text has already been curated by the producer.
    /// </summary>
    public bool HasCuratedErrorText { get; init; }

    /// <summary>
    /// Indicates whether the folder has schedule configuration but is not active.
    /// </summary>
    public bool IsScheduledButNotActive { get; init; } = false;

    /// <summary>
    /// Marks this monitoring item for deletion when processed by the receiver.
    /// </summary>
    public bool Delete { get; init; } = false;

    /// <summary>
    /// Marks the end of the initial data collection phase.
    /// </summary>
    public bool InitialCollectionComplete { get; init; } = false;

    /// <summary>
    /// Whether to include file names in results.
    /// </summary>
    public bool ReturnAllFileNames { get; init; } = false;

    /// <summary>
    /// The time evaluation type: Created or Modified.
    /// </summary>
    public TimeEvaluationType TimeEvaluationType { get; init; } = TimeEvaluationType.Created;
}

/// <summary>
/// Represents file information from SMB/Windows folder monitoring.
/// </summary>
public sealed class SmbWindowsFileInfo
{
    /// <summary>
    /// File name. Example: "test.xml".
    /// </summary>
    public required string FileName { get; init; }

    /// <summary>
    /// Full path to the file.
    /// </summary>
    public required string FullPath { get; init; }

    /// <summary>
    /// File size in bytes.
    /// </summary>
    public required long SizeBytes { get; init; }

    /// <summary>
    /// Creation time of the file.
    /// </summary>
    public required DateTime CreatedTime { get; init; }

    /// <summary>
    /// Last write time of the file.
    /// </summary>
    public required DateTime LastWriteTime { get; init; }
}
