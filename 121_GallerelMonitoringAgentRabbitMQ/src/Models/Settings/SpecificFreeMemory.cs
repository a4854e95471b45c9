/*
 * A free-memory QuotaLimit tied to a name and description, so it can be passed directly to
 * FreeMemoryHelper.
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
	public class SpecificFreeMemory : QuotaLimit
	{
		public string Name { get; set; }
		public string Description { get; set; }
	}
}
