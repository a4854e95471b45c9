/*
 * Holds one Logic App action or trigger for callers. It is filled by
 * LogicAppOperationApiResult.ConvertToLogicAppOperation, or for a run's trigger by
 * LogicAppRunApiResult.ConvertToLogicAppRun.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	[Serializable]
	public class LogicAppOperation
	{
		public string id { get; set; }

		public string name { get; set; }
		public DateTime? startTime { get; set; }
		public DateTime? endTime { get; set; }
		public string trackingId { get; set; }
		public string code { get; set; }
		/// <summary>
		/// Holds only the uri of the link, not the content; it is null when the source had no link.
		/// </summary>
		public string inputsLink { get; set; }
		public string outputsLink { get; set; }
		public string status { get; set; }
		public string type { get; set; }
		public int? repetitionCount { get; set; }
		public Dictionary<string, string> trackedProperties { get; set; }

		public LogicAppOperationError error { get; set; }

		public List<LogicAppOperationRepetition> repetition { get; set; }
	}
}
