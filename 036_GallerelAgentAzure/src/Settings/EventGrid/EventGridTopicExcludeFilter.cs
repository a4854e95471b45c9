namespace Gallerel.Agent.Azure.Settings.EventGrid
{
	/// <summary>
	/// Topic exclusion rule. A new filter starts Enabled with an empty pattern.
	/// </summary>
	public class EventGridTopicExcludeFilter
	{
		/// <summary>
		/// Gets or sets whether the filter is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the Regular expression filter to exclude Event Grid Topics from monitoring.
		/// </summary>
		public string Filter { get; set; } = string.Empty;
	}
}
