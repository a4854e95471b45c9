namespace Gallerel.Agent.Azure.Settings.EventHub
{
	/// <summary>
	/// One Event Hub, given by NamespaceName plus EventHubName. Its FlowWarningTimeSpan also
	/// defaults to 00:10:00, ten minutes, the same as the global default.
	/// </summary>
	public class SpecificEventHubConfiguration
	{
		/// <summary>
		/// Gets or sets whether this specific Event Hub is enabled for monitoring.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the Event Hub Namespace name.
		/// </summary>
		public string NamespaceName { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the Event Hub name (topic name).
		/// </summary>
		public string EventHubName { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the flow warning timespan for this specific Event Hub.
		/// If no messages arrive for this period, logs warning ("status empty").
		/// Format: "HH:mm:ss"
		/// </summary>
		public string FlowWarningTimeSpan { get; set; } = "00:10:00";
	}
}
