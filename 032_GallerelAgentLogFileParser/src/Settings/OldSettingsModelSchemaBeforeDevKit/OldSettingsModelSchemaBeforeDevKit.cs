using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;

namespace Gallerel.Agent.LogFileParser.Settings.OldSettingsModelSchemaBeforeDevKit;

/// <summary>
/// Only Version "1.4" is migrated. Nullable reference annotations are absent here, so any list or
/// string may deserialize as null. The migration guards lists with "?? []".
/// </summary>
public class SettingsModel14 // Settings model used in version 1.4 and before with Callout Service 2.0.1
{
    public string Environment
    {
        get;
        set;
    }

    /// <summary>
    /// Mapped to MinimumLevel.Override["Gallerel"]: true becomes Debug, false becomes Error.
    /// </summary>
    public bool Debug
    {
        get;
        set;
    }

    public string Version
    {
        get;
        set;
    }

    /// <summary>
    /// Read from the legacy file but not carried over by the migration.
    /// </summary>
    public string CultureInfo
    {
        get;
        set;
    }

    public List<Application> Applications
    {
        get;
        set;
    }

    /// <summary>
    /// Called a LogFileEvent if it monitors with XPath.
    /// </summary>
    public List<LogFileEvent> LogFileEvents
    {
        get;
        set;
    }

    /// <summary>
    /// Called a LogReader if it only Reads the file without Xpath(s).
    /// </summary>
    public List<LogFile> LogFiles
    {
        get;
        set;
    }
}

public class Application
{
    public int ApplicationId
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public string Description
    {
        get;
        set;
    }
}

public class LogFile : LogFileBase
{
    public RegexMatch Match
    {
        get;
        set;
    }

    public bool IsDateMatch
    {
        get;
        set;
    }
}
