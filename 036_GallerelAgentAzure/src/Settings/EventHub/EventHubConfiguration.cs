namespace Gallerel.Agent.Azure.Settings.EventHub
{
	using System.Collections.Generic;

	/// <summary>
	/// Global Event Hub settings. FlowWarningTimeSpan is a string, not a TimeSpan, so it must stay
	/// parseable in the HH:mm:ss form; the default 00:10:00 is ten minutes. Both lists start empty,
	/// not null.
	/// </summary>
	public class EventHubConfiguration
	{
		/// <summary>
		/// Gets or sets whether Event Hub monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the Event Hub exclusion filters.
		/// </summary>
		public List<EventHubExcludeFilter> ExcludeFilters { get; set; } = new List<EventHubExcludeFilter>();
		
		/// <summary>
		/// Gets or sets whether to send flow metrics (messages in/out) to Azure Monitor.
		/// When false, no flow metrics are sent to Azure Monitor (default).
		/// This setting is independent of flow status monitoring which runs continuously.
		/// Flow issues are detected in discovery (Future Mode) and monitored locally by Agent.
		/// </summary>
		public bool FlowMonitoringEnabled { get; set; } = false;
		
		/// <summary>
		/// Gets or sets the flow warning timespan for test-eventhub command detection.
		/// If no messages arrive for this period, logs warning ("status empty").
		/// Format: "HH:mm:ss"
		/// </summary>
		public string FlowWarningTimeSpan { get; set; } = "00:10:00";
		
		/// <summary>
		/// Gets or sets the specific Event Hub configurations.
		/// </summary>
		public List<SpecificEventHubConfiguration> SpecificEventHubs { get; set; } = new List<SpecificEventHubConfiguration>();
	}
}
