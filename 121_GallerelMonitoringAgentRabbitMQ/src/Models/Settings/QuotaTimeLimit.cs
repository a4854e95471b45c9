/*
 * Adds warning and error quotas to TimeLimit, so depth limits, age spans and quotas sit in one
 * setting.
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
    public class QuotaTimeLimit : TimeLimit
    {
		public int WarningQuota { get; set; }
		public int ErrorQuota { get; set; }
	}
}
