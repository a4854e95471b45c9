using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// Contains settings for the AI based diagnostics of the Azure Agent (in the namespace its callers import).
/// </summary>
[SettingsSection("AiDiagnostics", Order = 4)]
public class AiDiagnosticsSettingsModel
{
    public bool Enabled { get; set; }
    public string Provider { get; set; } = String.Empty;
    public string Endpoint { get; set; } = String.Empty;
    /// <summary>
    /// Marked for protection, so this value is stored protected in the settings.
    /// </summary>
    [Protect]
    public string ApiKey { get; set; } = String.Empty;
    public string DeploymentOrModel { get; set; } = String.Empty;
    public int IntervalInSeconds { get; set; }
    public string ClearTime { get; set; } = String.Empty;
    public int MaxTokens { get; set; }
    public float Temperature { get; set; }
    /// <summary>
    /// Keyed by log file; each value is the read position in that file.
    /// </summary>
    public Dictionary<string, long> Offsets { get; set; } = [];
    public bool ReadAllLogFiles { get; set; } = false;

    /// <summary>
    /// The scan interval, or 300 seconds when none is set.
    /// </summary>
    public int GetIntervalInSeconds() => IntervalInSeconds > 0 ? IntervalInSeconds : 300;
}
