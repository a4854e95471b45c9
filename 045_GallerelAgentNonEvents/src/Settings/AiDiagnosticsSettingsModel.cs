using Gallerel.Libraries.SettingsProtection;

// The agent's files import the AI settings from this namespace; like the other agents' copies, the
// class belongs to this agent's own settings tree.
namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// Contains settings for the AI based diagnostics of the Non-Events Agent.
/// </summary>
[SettingsSection("AiDiagnostics", Order = 4)]
public class AiDiagnosticsSettingsModel
{
    public bool Enabled { get; set; }
    public string Provider { get; set; } = string.Empty;
    public string Endpoint { get; set; } = string.Empty;
    [Protect]
    public string ApiKey { get; set; }
    public string DeploymentOrModel { get; set; } = string.Empty;
    public int IntervalInSeconds { get; set; }
    public string ClearTime { get; set; } = string.Empty;
    public int MaxTokens { get; set; }
    public float Temperature { get; set; }
    public Dictionary<string, long> Offsets { get; set; } = [];
    public bool ReadAllLogFiles { get; set; }

    /// <summary>
    /// The scan interval, or 300 seconds when none is set.
    /// </summary>
    public int GetIntervalInSeconds() => IntervalInSeconds > 0 ? IntervalInSeconds : 300;
}
