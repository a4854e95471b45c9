namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// Process edit/detail view model exposing all configurable monitor properties for Boomi processes.
/// </summary>
public class ProcessEditViewModel
{
    public bool IsNew { get; set; }

    /// <summary>
    /// Lowercased so the value reads as a JavaScript boolean literal ("true"/"false") rather than
    /// C#'s "True"/"False".
    /// </summary>
    public string IsNewJs => IsNew.ToString().ToLower();

    /// <summary>
    /// Gets or sets the unique process name identifier.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Boomi process name.
    /// </summary>
    public string ProcessName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Boomi folder full path where the process is located.
    /// </summary>
    public string FolderFullPath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Boomi Atom name.
    /// </summary>
    public string AtomName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Boomi environment name.
    /// </summary>
    public string EnvironmentName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the full Process object for editing all configurable fields.
    /// </summary>
    public Models.Boomi.Process Process { get; set; } = new();

    /// <summary>
    /// Gets or sets the Atom information for context.
    /// </summary>
    public Models.Boomi.Atom Atom { get; set; } = new();

    /// <summary>
    /// Gets or sets the Environment information for context.
    /// </summary>
    public Models.Boomi.BoomiEnvironment Environment { get; set; } = new();

    #region Consumer Properties

    /// <summary>
    /// Default warning threshold as a TimeSpan string in days.hours:minutes:seconds form:
    /// "0.04:00:00" is four hours.
    /// </summary>
    public string WarningTimeSpan { get; set; } = "0.04:00:00";

    /// <summary>
    /// Default error threshold of one hour, shorter than the four-hour warning default.
    /// </summary>
    public string ErrorTimeSpan { get; set; } = "0.01:00:00";

    public bool EnabledTrendErrorEvaluation { get; set; }

    /// <summary>
    /// Yields the bare "checked" attribute or an empty string so the view can place it directly in
    /// the checkbox tag.
    /// </summary>
    public string EnabledTrendErrorEvaluationChecked => EnabledTrendErrorEvaluation ? "checked" : "";

    public bool EnableClearDateTime { get; set; }

    public string EnableClearDateTimeChecked => EnableClearDateTime ? "checked" : "";

    public DateTimeOffset? ClearDateTime { get; set; }

    /// <summary>
    /// Matches the datetime-local input format, without offset or fractional seconds; empty when no
    /// clear time is set, leaving the field blank.
    /// </summary>
    public string ClearDateTimeFormatted => ClearDateTime?.ToString("yyyy-MM-ddTHH:mm:ss") ?? string.Empty;

    #endregion

    #region Boomi-specific Properties

    public bool IgnoreFailedExecutions { get; set; }

    public string IgnoreFailedExecutionsChecked => IgnoreFailedExecutions ? "checked" : "";

    public int NumberOfRetries { get; set; }

    public int TotalTimeForRetrying { get; set; }

    #endregion
}
