/*
 * Holds the settings for the section named "AiDiagnostics" at order 4, with the API key marked by
 * the Protect attribute.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.Settings
{
    [SettingsSection("AiDiagnostics", Order = 4)]
    public class AiDiagnosticsSettingsModel
    {
        public bool Enabled { get; set; }
        public string? Provider { get; set; }
        public string? Endpoint { get; set; }
        [Protect]
        public string? ApiKey { get; set; }
        public string? DeploymentOrModel { get; set; }
        /// <summary>
        /// MaxTokens and Temperature fall back to 0 when the section leaves them out, unlike
        /// IntervalInSeconds.
        /// </summary>
        public int MaxTokens { get; set; }
        public float Temperature { get; set; }
        /// <summary>
        /// Defaults to 60 when the section leaves it out.
        /// </summary>
        public int IntervalInSeconds { get; set; } = 60;
        public string? ClearTime { get; set; }
        public Dictionary<string, long>? Offsets { get; set; }
        public bool ReadAllLogFiles { get; set; } = false;
    }
}
