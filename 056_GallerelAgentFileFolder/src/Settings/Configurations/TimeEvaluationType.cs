namespace Gallerel.Agent.FileFolder.Settings.Configurations;

/// <summary>
/// Specifies which file timestamp should be used when evaluating whether a file is
/// considered "new" or otherwise within an allowed age window.
/// </summary>
public enum TimeEvaluationType
{
    /// <summary>
    /// Use the file's creation timestamp.
    /// </summary>
    Created = 1,

    /// <summary>
    /// Use the file's last-modified timestamp.
    /// </summary>
    Modified
}
