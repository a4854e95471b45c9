/*
 * Describes the Logging settings section as plain bindable classes. Logging holds LogLevel, which
 * holds the minimum levels, the enrichers and the sink list; each sink carries its name and flat
 * arguments. Every member is nullable, so a key missing from configuration stays null.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Core.McpServer.Models.Options;

/// <summary>The <c>Logging</c> section for this package.</summary>
[SettingsSection("Logging", Order = 400)]
public class LoggingSettingsModel
{
    public LogLevelSettingsModel? LogLevel { get; set; }
}

/// <summary>Serilog <c>MinimumLevel</c>/<c>Enrich</c>/<c>WriteTo</c> shape under <c>Logging</c>.</summary>
public class LogLevelSettingsModel
{
    public MinimumLevelSettingsModel? MinimumLevel { get; set; }

    public string[]? Enrich { get; set; }

    public WriteToSettingsModel[]? WriteTo { get; set; }
}

/// <summary><c>Default</c> minimum log level plus the per-namespace <c>Override</c> map.</summary>
public class MinimumLevelSettingsModel
{
    public string? Default { get; set; }

    /// <summary>
    /// Keys are namespaces and values are level names, both kept as strings.
    /// </summary>
    public Dictionary<string, string>? Override { get; set; }
}

/// <summary>One Serilog sink entry under <c>WriteTo</c>: the sink <c>Name</c> plus its <c>Args</c>.</summary>
public class WriteToSettingsModel
{
    public string? Name { get; set; }

    public ArgsSettingsModel? Args { get; set; }
}

/// <summary>Flat <c>Args</c> values of a <c>WriteTo</c> sink entry, such as the console output template.</summary>
public class ArgsSettingsModel
{
    /// <summary>
    /// Named in lowercase, like the sink argument keys they bind.
    /// </summary>
    public string? path { get; set; }

    public string? formatter { get; set; }

    public int? retainedFileCountLimit { get; set; }

    public long? fileSizeLimitBytes { get; set; }

    public bool? rollOnFileSizeLimit { get; set; }

    public string? theme { get; set; }

    public string? outputTemplate { get; set; }
}
