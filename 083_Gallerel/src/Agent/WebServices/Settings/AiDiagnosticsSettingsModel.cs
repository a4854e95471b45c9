/*
 * Holds the AI diagnostics settings as a plain property bag whose text and dictionary members
 * start non-null.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.WebServices.Settings;

/// <summary>
/// Settings model for AI diagnostics feature.
/// </summary>
[SettingsSection("AiDiagnostics", Order = 4)]
public class AiDiagnosticsSettingsModel
{
    public bool Enabled { get; set; }

    public string Provider { get; set; } = string.Empty;

    public string Endpoint { get; set; } = string.Empty;

    /// <summary>
    /// Unlike the other text settings, ApiKey has no initializer, so it stays null until assigned.
    /// </summary>
    [Protect]
    public string ApiKey { get; set; }

    public string DeploymentOrModel { get; set; } = string.Empty;

    public int IntervalInSeconds { get; set; }

    public int MaxTokens { get; set; }

    public float Temperature { get; set; }

    public string ClearTime { get; set; } = string.Empty;

    public bool ReadAllLogFiles { get; set; }

    /// <summary>
    /// Starts as an empty dictionary rather than null.
    /// </summary>
    public Dictionary<string, long> Offsets { get; set; } = new();
}
