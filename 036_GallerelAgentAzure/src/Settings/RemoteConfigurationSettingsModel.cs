/*
 * Holds an on/off flag, a URL and a refresh interval in seconds, which defaults to 300.
 */
namespace Gallerel.Agent.Azure.Settings;

public class RemoteConfigurationSettingsModel
{
	#region Properties

	public bool Enabled { get; set; }
	public string RemoteConfigUrl { get; set; } = string.Empty;
	public int RefreshIntervalInSeconds { get; set; } = 300; // 5 minutes default

	#endregion
}
