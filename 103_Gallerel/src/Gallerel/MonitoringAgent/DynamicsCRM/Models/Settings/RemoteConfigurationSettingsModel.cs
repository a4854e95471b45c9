using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings
{
	/// <summary>
	/// Class to expose remote configurations of an monitoring agent
    /// </summary>
	public class RemoteConfigurationSettingsModel : SettingsModel, IProtectedModel
	{		
		/// <summary>
		/// Omitted from JSON when null, and Order = int.MaxValue writes it after all other
		/// properties.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = int.MaxValue)]
		public Dictionary<string, string> ProtectedValues { get; set; }
	}
}
