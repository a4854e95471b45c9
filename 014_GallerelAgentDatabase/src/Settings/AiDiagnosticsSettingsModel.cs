/*
 * Holds the AI diagnostics settings as mutable properties with defaults, and gives an interval
 * accessor that replaces a non-positive stored value with 300 seconds.
 */
using System.Collections.Generic;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings
{
    [SettingsSection("AiDiagnostics", Order = 4)]
    public class AiDiagnosticsSettingsModel
    {
        public bool Enabled { get; set; } = false;
        public string Provider { get; set; } = "OpenAI";
        public string Endpoint { get; set; } = "https://api.openai.com/v1";
        /// <summary>
        /// Only ApiKey carries the Protect marker.
        /// </summary>
        [Protect]
        public string ApiKey { get; set; } = "";
        public string DeploymentOrModel { get; set; } = "gpt-4o-mini";
        public int IntervalInSeconds { get; set; } = 300;
        public int MaxTokens { get; set; } = 500;
        public float Temperature { get; set; } = 0.7f;
        public string ClearTime { get; set; } = "";
        public Dictionary<string, long> Offsets { get; set; } = [];
        public bool ReadAllLogFiles { get; set; } = false;

        /// <summary>
        /// Zero or negative values fall back to 300, so 0 or -5 gives 300 and 60 gives 60. Reading
        /// IntervalInSeconds directly skips this guard.
        /// </summary>
        public int GetIntervalInSeconds() => IntervalInSeconds > 0 ? IntervalInSeconds : 300;
    }
}
