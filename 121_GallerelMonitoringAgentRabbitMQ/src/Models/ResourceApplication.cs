/*
 * Pairs lists of applications and resources; neither list is created here, so both start null.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.RabbitMQ.Models
{
	internal class ResourceApplication
	{
		public List<Application> Applications { get; set; }
		public List<Resource> Resources { get; set; }
	}
}
