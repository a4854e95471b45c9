using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.LogFileParser.Settings;

[SettingsSection("AiDiagnostics", Order = 4)]
public class AiDiagnosticsSettingsModel
{
    public bool Enabled { get; set; }
    public string? Provider { get; set; }
    public string? Endpoint { get; set; }
    /// <summary>
    /// Marked with [Protect] so the settings protection library handles this value rather than
    /// treating it as plain text like the other properties.
    /// </summary>
    [Protect]
    public string? ApiKey { get; set; }
    public string? DeploymentOrModel { get; set; }
    public int IntervalInSeconds { get; set; }
    public int MaxTokens { get; set; }
    public float Temperature { get; set; }
    public string? ClearTime { get; set; }
    /// <summary>
    /// Keyed by string with a long position per entry; null means no positions are stored.
    /// </summary>
    public Dictionary<string, long>? Offsets { get; set; }
    public bool ReadAllLogFiles { get; set; }

    /// <summary>
    /// The scan interval, or the recommended 900 seconds when none is set.
    /// </summary>
    public int GetIntervalInSeconds() => IntervalInSeconds > 0 ? IntervalInSeconds : 900;

    /// <summary>
    /// The response token limit, or the default 1024 when none is set.
    /// </summary>
    public int GetMaxTokens() => MaxTokens > 0 ? MaxTokens : 1024;
}
