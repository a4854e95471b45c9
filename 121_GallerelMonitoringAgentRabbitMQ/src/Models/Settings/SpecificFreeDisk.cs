/*
 * A free-disk Limit tied to a name and description, with the same evaluation type and warning and
 * error limits.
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
	public class SpecificFreeDisk : Limit
	{
		public string Name { get; set; }
		public string Description { get; set; }
	}
}
