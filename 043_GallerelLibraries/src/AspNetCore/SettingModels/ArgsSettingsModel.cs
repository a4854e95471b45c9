using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Libraries.AspNetCore.SettingModels;

/// <summary>
///     Model for loading log event write to setting definitions in AppSettings.json file.
/// </summary>
[SuppressMessage("Style", "IDE1300:Use compound name", Justification = "Matching AppSettings.json file.")]
[SuppressMessage("Style", "CA1707:Identifiers should not contain underscores", Justification = "Matching AppSettings.json file.")]
public class ArgsSettingsModel
{
    /// <summary>
    ///     Gets or sets the path to the log file.
    /// </summary>
    public string? path { get; set; }

    /// <summary>
    ///     Gets or sets the formatter to use when logging.
    /// </summary>
    public string? formatter { get; set; }

    /// <summary>
    ///     Gets or sets the maximum number of log files to retain.
    /// </summary>
    public int? retainedFileCountLimit { get; set; }

    /// <summary>
    ///     Gets or sets the maximum size, in bytes, of a log file.
    /// </summary>
    public int? fileSizeLimitBytes { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether to roll the log file when the file size limit is reached.
    /// </summary>
    public bool? rollOnFileSizeLimit { get; set; }

    /// <summary>
    ///     Gets or sets the theme to use when logging.
    /// </summary>
    public string? theme { get; set; }

    /// <summary>
    ///     Gets or sets the output template to use when logging.
    /// </summary>
    public string? outputTemplate { get; set; }
}
