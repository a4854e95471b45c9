namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// The "Serilog" section of the agent's settings file.
/// </summary>
public class SerilogSettingsModel
{
    public LogLevel LogLevel { get; set; }
}

/// <summary>
/// Serilog configuration as Serilog.Settings.Configuration reads it.
/// </summary>
public class LogLevel
{
    public MinimumLevel MinimumLevel { get; set; }

    public List<string> Enrich { get; set; }

    public List<WriteTo> WriteTo { get; set; }
}

public class MinimumLevel
{
    public string Default { get; set; }

    /// <summary>
    /// Minimum level per source context, e.g. "Gallerel" → "Debug".
    /// </summary>
    public Dictionary<string, string> Override { get; set; }
}

/// <summary>
/// One sink: its name ("File", "Console") and its arguments.
/// </summary>
public class WriteTo
{
    public string Name { get; set; }

    public Dictionary<string, string> Args { get; set; }
}
