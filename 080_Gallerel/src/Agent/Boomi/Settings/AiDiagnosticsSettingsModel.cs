/*
 * Holds the AiDiagnostics settings section, with ApiKey marked by the Protect attribute and an
 * interval that falls back to a default.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Boomi.Settings;

/// <summary>
/// Runtime AI diagnostics settings.
/// </summary>
[SettingsSection("AiDiagnostics", Order = 4)]
public class AiDiagnosticsSettingsModel
{
    public bool Enabled { get; set; }
    public string Provider { get; set; }

    public string Endpoint { get; set; }

    [Protect]
    public string ApiKey { get; set; }

    public string DeploymentOrModel { get; set; }

    public int IntervalInSeconds { get; set; }

    public int MaxTokens { get; set; }

    public float Temperature { get; set; }

    public string ClearTime { get; set; }

    /// <summary>
    /// Nullable, so readers must handle a missing map.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, long>? Offsets { get; set; }

    public bool ReadAllLogFiles { get; set; }

    /// <summary>
    /// Zero or negative values, including an unset 0, give 300 seconds; 60 stays 60, and -5 becomes
    /// 300.
    /// </summary>
    public int GetIntervalInSeconds() => IntervalInSeconds > 0 ? IntervalInSeconds : 300;
}
