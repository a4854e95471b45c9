/*
 * Adds warning and error quotas to Limit; FreeMemoryHelper reads them as free-memory percentages
 * in Percent mode.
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
	public class QuotaLimit : Limit
	{
		public int WarningQuota { get; set; }
		public int ErrorQuota { get; set; }
	}
}
