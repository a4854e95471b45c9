namespace Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;

using Gallerel.Agent.FileFolder.Settings.Configurations;

/// <summary>
/// Represents the Union type "File" supported by Gallerel Agent.
/// </summary>
public sealed class NfsUnionType
{
    /// <summary>
    /// The id of the configuration in front-end.
    /// </summary>
    public required Guid ConfigurationId { get; init; }

    /// <summary>
    /// Name of the configuration.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Description of the configuration.
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// Gets the application id where data are stored in Gallerel.
    /// </summary>
    public required int ApplicationId { get; init; }

    /// <summary>
    /// Gets the category id where data are stored in Gallerel.
    /// </summary>
    public required int CategoryId { get; init; }

    /// <summary>
    /// Gets which folder to read files from.
    /// </summary>
    public required string FolderPath { get; init; }

    /// <summary>
    /// When the <see cref="TimeEvaluationType"/> is "Created" warnings should occur if files are not read within timespan.
    /// When the <see cref="TimeEvaluationType"/> is "Modified" warnings should occur if files are not updated within timespan.
    /// WARNING!! This value must be lower then the value of 'ErrorTimeSpan'
    /// </summary>
    public required TimeSpan WarningTimeSpan { get; init; }

    /// <summary>
    /// When the <see cref="TimeEvaluationType"/> is "Created" errors should occur if files are not read within timespan.
    /// When the <see cref="TimeEvaluationType"/> is "Modified" errors should occur if files are not updated within timespan.
    /// WARNING!! This value must be greater then the value of 'WarningTimeSpan'
    /// </summary>
    public required TimeSpan ErrorTimeSpan { get; init; }

    /// <summary>
    /// Evaluate number of files in the folder matching the configured filter.
    /// </summary>
    public required bool CountEvaluationEnabled { get; init; }

    /// <summary>
    /// When a number of files have gathered, reach this threshold for Warning.
    /// </summary>
    public required int WarningCount { get; init; }

    /// <summary>
    /// When a number of files have gathered, reach this threshold for Error.
    /// </summary>
    public required int ErrorCount { get; init; }

    /// <summary>
    /// Gets the message should be displayed when folder is ok.
    /// </summary>
    public string? SuccessMessage { get; init; }

    /// <summary>
    /// Gets the message when warning is evaluated.
    /// </summary>
    public string? WarningMessage { get; init; }

    /// <summary>
    /// Gets the messages when error is evaluated.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Gets what timestamp to use when reporting the age of files.
    /// </summary>
    public TimeEvaluationType TimeEvaluationType { get; init; } = TimeEvaluationType.Created;

    /// <summary>
    /// Gets a list of files found by this monitor.
    /// </summary>
    public required List<NfsFileItem> Files { get; init; }

    /// <summary>
    /// Gets when information was collected.
    /// </summary>
    public required DateTimeOffset CollectionTime { get; init; }
    /// <summary>
    /// Gets the duration for the background collection of information from the source.
    /// </summary>
    public TimeSpan CollectionDuration { get; init; }

    /// <summary>
    /// Boolean value to indicate if there was an error when collection information.
    /// </summary>
    public bool CollectionFailed { get; init; }

    /// <summary>
    /// Gets if the error was a connection error.
    /// </summary>
    public bool IsConnectionError { get; init; }

    /// <summary>
    /// Gets the error message when collection failed.
    /// </summary>
    public string? ErrorText { get; init; }

    /// <summary>
    /// Gets if this configuration is scheduled but not active right now.
    /// </summary>
    public bool IsScheduledButNotActive { get; init; }

    /// <summary>
    /// Gets a value indicating whether gathered or due monitoring information is deleted as soon as
    /// it is collected and sent to Gallerel "as is". Default value is Switch to "false".
    /// </summary>
    public bool Delete { get; init; }

    /// <summary>
    /// Gets a value indicating whether the initial collection handshake has completed.
    /// Default is false; the processor waits for at least one successful collection cycle
    /// before sending SuccessResult, preventing startup false positives.
    /// </summary>
    public bool InitialCollectionComplete { get; init; }

    /// <summary>
    /// Gets a value indicating whether all directory listing entries should be included in Metadata
    /// instead of filtering by the SearchPattern. Default is false.
    /// </summary>
    public bool ReturnAllFileNames { get; init; }
}
