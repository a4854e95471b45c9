namespace Gallerel.Agent.Azure.Settings.ContainerApp
{
	using System.Collections.Generic;

	/// <summary>
	/// Container App settings hold an on/off switch plus exclusion filters, which start as an empty
	/// list.
	/// </summary>
	public class ContainerAppConfiguration
	{
		/// <summary>
		/// Gets or sets whether Container App monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the exclusion filters for Container Apps.
		/// </summary>
		public List<ContainerAppExcludeFilter> ExcludeFilters { get; set; } = new List<ContainerAppExcludeFilter>();
	}
}
