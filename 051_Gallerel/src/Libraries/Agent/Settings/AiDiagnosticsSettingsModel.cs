using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// Contains settings for the AI based diagnostics of the IBM MQ Agent (the "AiDiagnostics" section).
/// </summary>
[SettingsSection("AiDiagnostics", Order = 4)]
public class AiDiagnosticsSettingsModel
{
    public bool Enabled { get; set; }
    public string Provider { get; set; } = string.Empty;
    public string Endpoint { get; set; } = string.Empty;

    [Protect]
    public string ApiKey { get; set; } = string.Empty;
    public string DeploymentOrModel { get; set; } = string.Empty;
    public int IntervalInSeconds { get; set; }

    /// <summary>
    /// Kept as text, not a parsed time.
    /// </summary>
    public string ClearTime { get; set; } = string.Empty;

    /// <summary>
    /// Keyed by log file; each value is the read position in that file.
    /// </summary>
    public Dictionary<string, long> Offsets { get; set; } = [];
    public bool ReadAllLogFiles { get; set; }
    public int MaxTokens { get; set; }
    public float Temperature { get; set; }

    /// <summary>
    /// The scan interval, or 300 seconds when none is set.
    /// </summary>
    public int GetIntervalInSeconds() => IntervalInSeconds > 0 ? IntervalInSeconds : 300;

    /// <summary>
    /// The response token limit, or 1024 when none is set.
    /// </summary>
    public int GetMaxTokens() => MaxTokens > 0 ? MaxTokens : 1024;

    public float GetTemperature() => Temperature;
}
