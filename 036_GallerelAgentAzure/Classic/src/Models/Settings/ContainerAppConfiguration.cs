using Gallerel.Agent.Azure.Base.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Settings
{
	/// <summary>
	/// Configuration for Azure Container Apps monitoring.
	/// </summary>
	public class ContainerAppConfiguration
	{
		/// <summary>
		/// Gets or sets a value indicating whether Container Apps monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Gets or sets the exclude filters for container apps.
		/// </summary>
		public List<ExcludeFilter> ExcludeFilters { get; set; } = new List<ExcludeFilter>();
	}
}
