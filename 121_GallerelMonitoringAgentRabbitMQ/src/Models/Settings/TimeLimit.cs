using System;
using Newtonsoft.Json;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Models;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;

namespace Gallerel.MonitoringAgent.RabbitMQ.Models.Settings
{
    /// <summary>
    /// Adds message age limits. A timestamp older than now minus a span raises the status: with
    /// ErrorTimeSpan at 30 minutes, anything older than 30 minutes is an Error.
    /// </summary>
    public class TimeLimit : Limit
    {
		/// <summary>
		/// Gets or sets the warn time span.
		/// </summary>
		/// <value>
		/// The warn time span.
		/// </value>
		public TimeSpan	WarningTimeSpan { get; set; }
		
		/// <summary>
		/// Gets or sets the error time span.
		/// </summary>
		/// <value>
		/// The error time span.
		/// </value>
		public TimeSpan ErrorTimeSpan { get; set; }
	}
}
