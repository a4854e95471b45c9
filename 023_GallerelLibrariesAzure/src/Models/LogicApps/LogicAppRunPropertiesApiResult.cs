/*
 * Properties block of a run; ConvertToLogicAppRun reads its times, status, correlation, error and
 * trigger.
 */
using System;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	internal class LogicAppRunPropertiesApiResult
	{
		/// <summary>
		/// Non-nullable, so a run whose start time was never set maps to DateTime.MinValue.
		/// </summary>
		public DateTime startTime { get; set; }

		public DateTime? endTime { get; set; }

		public DateTime waitEndTime { get; set; }

		public string status { get; set; }

		public string code { get; set; }

		public LogicAppOperationCorrelation correlation { get; set; }

		public LogicAppRunPropertiesWorkflowApiResult workflow { get; set; }

		public LogicAppRunPropertiesTriggerApiResult trigger { get; set; }

		public LogicAppRunPropertiesResponseApiResult response { get; set; }

		public LogicAppRunPropertiesErrorApiResult error { get; set; }
	}
}
