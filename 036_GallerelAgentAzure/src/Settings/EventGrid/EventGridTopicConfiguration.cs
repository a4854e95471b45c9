namespace Gallerel.Agent.Azure.Settings.EventGrid
{
	using System.Collections.Generic;

	/// <summary>
	/// Event Grid Topic settings hold only an on/off switch and exclusion filters, which start
	/// empty.
	/// </summary>
	public class EventGridTopicConfiguration
	{
		/// <summary>
		/// Gets or sets whether Event Grid Topic monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the Event Grid Topic exclusion filters.
		/// </summary>
		public List<EventGridTopicExcludeFilter> ExcludeFilters { get; set; } = new List<EventGridTopicExcludeFilter>();
	}
}
