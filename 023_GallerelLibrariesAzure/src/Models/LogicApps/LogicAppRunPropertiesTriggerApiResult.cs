/*
 * Trigger of a run, which ConvertToLogicAppRun turns into a LogicAppOperation with name, status,
 * times, clientTrackingId and link uris.
 */
using System;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	internal class LogicAppRunPropertiesTriggerApiResult
	{
		public DateTime? endTime { get; set; }
		public InputOutputLink inputsLink { get; set; }
		public string name { get; set; }
		public InputOutputLink outputsLink { get; set; }
		public DateTime? startTime { get; set; }
		public string status { get; set; }
		public LogicAppOperationCorrelation correlation { get; set; }
	}
}
