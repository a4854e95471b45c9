/*
 * Base threshold setting: an evaluation type plus warning and error limits, which the helpers read
 * as megabytes in Fixed mode.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Models;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;

namespace Gallerel.MonitoringAgent.RabbitMQ.Models.Settings
{
	public class Limit
	{
		/// <summary>
		/// A null evaluationType in the JSON is skipped, leaving the enum at its default.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EvaluationType	EvaluationType { get; set; }
		public int				WarningLimit { get; set; }
		public int				ErrorLimit { get; set; }
	}
}
