/*
 * Response block of a run; it is not mapped into LogicAppRun but still appears in raw through
 * serialization of the whole result.
 */
using System;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	internal class LogicAppRunPropertiesResponseApiResult
	{
		public string name { get; set; }
		public InputOutputLink outputsLink { get; set; }
		public DateTime? startTime { get; set; }
		public DateTime? endTime { get; set; }
		public LogicAppOperationCorrelation correlation { get; set; }
		public string status { get; set; }
		public string code { get; set; }
	}
}
