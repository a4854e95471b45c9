/*
 * Holds the settings shared by one monitored log file in the older settings schema, with time
 * spans and dates kept as unparsed strings.
 */
namespace Gallerel.Agent.LogFileParser.Settings.OldSettingsModelSchemaBeforeDevKit;

public class LogFileBase
{
    public int ApplicationId { get; set; }

    public bool Enabled { get; set; }

    public string? Name { get; set; }
    public string? Folder { get; set; }

    /// <summary>
    /// Both thresholds stay raw strings here; this class does no parsing or validation.
    /// </summary>
    public string? WarningTimeSpan { get; set; }
    public string? ErrorTimeSpan { get; set; }
    public string? Filter { get; set; }

    public string? Description { get; set; }

    public string? ClearDateTime { get; set; }

    public IncludeFileByTime? IncludeFileByTime { get; set; }

    public string? IncludeFileTimeSpan { get; set; }

    public bool IncludeChildFolder { get; set; }
    public string? ChildFolderRegexFilter { get; set; }
}
