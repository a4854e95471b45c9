using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.FileFolder.Settings
{
	/// <summary>
	/// AI diagnostics configuration.
	/// </summary>
	[SettingsSection("AiDiagnostics", Order = 4)]
	public class AiDiagnosticsSettingsModel
	{
		public bool Enabled { get; set; }

		/// <summary>
		/// Defaults to an empty string rather than null, as do the other string settings except
		/// ApiKey.
		/// </summary>
		public string Provider { get; set; } = string.Empty;

		public string Endpoint { get; set; } = string.Empty;

		/// <summary>
		/// API key (protected when stored).
		/// </summary>
		[Protect]
		public string ApiKey { get; set; }

		/// <summary>
		/// Model or deployment name.
		/// </summary>
		public string DeploymentOrModel { get; set; } = string.Empty;

		public int IntervalInSeconds { get; set; }

		public int MaxTokens { get; set; }

		public float Temperature { get; set; }

		public bool ReadAllLogFiles { get; set; }

		public string ClearTime { get; set; } = string.Empty;

		/// <summary>
		/// Starts as an empty dictionary rather than null, so entries can be added without a null
		/// check; each entry maps a string key to a long offset.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, long> Offsets { get; set; } = new();

		/// <summary>
		/// The scan interval, or 300 seconds when none is set.
		/// </summary>
		public int GetIntervalInSeconds() => IntervalInSeconds > 0 ? IntervalInSeconds : 300;
	}
}
