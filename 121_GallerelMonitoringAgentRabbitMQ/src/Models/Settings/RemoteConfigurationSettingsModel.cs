/*
 * Extends the settings model with a dictionary of encrypted values, exposed through
 * IProtectedModel. An order of Int32.MaxValue writes it after every other property. A null
 * dictionary is left out of the JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.RabbitMQ.Models.Settings
{
	public class RemoteConfigurationSettingsModel : SettingsModel, IProtectedModel
	{
		/// <summary>
		/// Values that are encrypted.
		/// </summary>
		[JsonProperty(Order = Int32.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
		public Dictionary<string, string> ProtectedValues { get; set; }
	}
}
