using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;

/// <summary>
/// Internal model representing an FTP folder monitoring event.
/// </summary>
public sealed class FtpUnionType
{
    /// <summary>
    /// Stays the same across renames and is used to find and remove the entry produced under a
    /// previous name.
    /// </summary>
    public required Guid ConfigurationId { get; init; }
    public required string Name { get; init; }
    public required string Description { get; init; }
    public required int ApplicationId { get; init; }
    public required int CategoryId { get; init; }
    public required string FolderPath { get; init; }
    /// <summary>
    /// Both spans are subtracted from CollectionTime to form the age cutoffs. The error span is
    /// checked first.
    /// </summary>
    public required TimeSpan WarningTimeSpan { get; init; }
    public required TimeSpan ErrorTimeSpan { get; init; }
    public TimeEvaluationType TimeEvaluationType { get; init; } = TimeEvaluationType.Created;
    public required bool CountEvaluationEnabled { get; init; }
    /// <summary>
    /// Used only when CountEvaluationEnabled is set. A status changes only when the file count is
    /// strictly greater than the limit.
    /// </summary>
    public required int WarningCount { get; init; }
    public required int ErrorCount { get; init; }

    // Custom messages (per configuration)
    public string? SuccessMessage { get; init; }
    /// <summary>
    /// A non-blank message is placed on its own line before the default threshold text. A blank
    /// message is ignored.
    /// </summary>
    public string? WarningMessage { get; init; }
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// An empty list produces no time-based status and a count of 0.
    /// </summary>
    public required List<FtpFileItem> Files { get; init; }
    public required DateTime CollectionTime { get; init; }
    public TimeSpan CollectionDuration { get; init; }

    /// <summary>
    /// FTP server host.
    /// </summary>
    public string Host { get; init; } = string.Empty;

    /// <summary>
    /// FTP server port.
    /// </summary>
    public int Port { get; init; }

    /// <summary>
    /// Indicates whether collection failed.
    /// </summary>
    public bool CollectionFailed { get; init; } = false;

    /// <summary>
    /// Indicates this is a connection error (SSL, timeout, DNS).
    /// </summary>
    public bool IsConnectionError { get; init; } = false;

    /// <summary>
    /// Error message if collection failed.
    /// </summary>
    public string? ErrorText { get; init; }
    /// <summary>
    /// Only considered when CollectionFailed is false.
    /// </summary>
    public bool IsScheduledButNotActive { get; init; }

    /// <summary>
    /// Indicates this configuration is being deleted and the resource should be removed from the collection.
    /// </summary>
    public bool Delete { get; init; }

    /// <summary>
    /// Indicates this is an initial collection complete signal - Indicates that all FTP survailence should be marked as ready
    /// </summary>
    public bool InitialCollectionComplete { get; init; }

    /// <summary>
    /// Indicates whether all file names should be returned in the output.
    /// </summary>
    public bool ReturnAllFileNames { get; init; }
}
