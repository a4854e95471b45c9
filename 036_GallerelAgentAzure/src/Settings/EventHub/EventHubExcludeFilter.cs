namespace Gallerel.Agent.Azure.Settings.EventHub
{
	/// <summary>
	/// Event Hub exclusion rule. A new filter starts Enabled with an empty pattern.
	/// </summary>
	public class EventHubExcludeFilter
	{
		/// <summary>
		/// Gets or sets whether the filter is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the Regular expression filter to exclude Event Hubs from monitoring.
		/// </summary>
		public string Filter { get; set; } = string.Empty;
	}
}
