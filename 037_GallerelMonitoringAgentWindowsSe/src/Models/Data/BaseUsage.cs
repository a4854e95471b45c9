using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
	/// <summary>
	/// Base for scan results: a fault is carried on the object instead of being thrown.
	/// </summary>
	public class BaseUsage
	{
		/// <summary>
		/// When there was a fault in scanning this category, return an exception.
		/// </summary>
		public Exception Exception { get; set; }

		/// <summary>
		/// True if this usage has an exception
		/// </summary>
		public bool HasException => this.Exception != null;
	}
}
