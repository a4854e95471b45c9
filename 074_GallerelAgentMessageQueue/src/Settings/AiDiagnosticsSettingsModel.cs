/*
 * Holds the AI diagnostics settings section (provider, endpoint, request limits and per-key
 * offsets), with one helper that supplies a default scan interval.
 */
using System.Collections.Generic;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.MessageQueue.Settings;

[SettingsSection("AiDiagnostics", Order = 4)]
public class AiDiagnosticsSettingsModel
{
    public bool Enabled { get; set; }

    public string Provider { get; set; } = string.Empty;

    /// <summary>
    /// Unlike the other strings, ApiKey has no default, so it stays null until set.
    /// </summary>
    [Protect]
    public string ApiKey { get; set; }

    public string Endpoint { get; set; } = string.Empty;

    public string DeploymentOrModel { get; set; } = string.Empty;

    /// <summary>
    /// GetIntervalInSeconds treats zero or negative as unset.
    /// </summary>
    public int IntervalInSeconds { get; set; }

    public int MaxTokens { get; set; }

    public float Temperature { get; set; }

    public string ClearTime { get; set; } = string.Empty;

    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public Dictionary<string, long> Offsets { get; set; } = new();

    public bool ReadAllLogFiles { get; set; }

    /// <summary>
    /// The scan interval, or 300 seconds when none is set.
    /// </summary>
    public int GetIntervalInSeconds() => IntervalInSeconds > 0 ? IntervalInSeconds : 300;
}
