/*
 * Properties block of one action, read by LogicAppOperationApiResult.ConvertToLogicAppOperation.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	internal class LogicAppOperationPropertiesApiResult
	{
		public DateTime? startTime { get; set; }

		public DateTime? endTime { get; set; }

		public string status { get; set; }

		public string code { get; set; }
		public Dictionary<string, string> trackedProperties { get; set; }

		public LogicAppOperationPropertiesCorrelationApiResult correlation { get; set; }

		/// <summary>
		/// Non-nullable, so an absent value reads as 0 and is copied into the nullable
		/// repetitionCount.
		/// </summary>
		public int repetitionCount { get; set; }

		public InputOutputLink inputsLink { get; set; }
		public InputOutputLink outputsLink { get; set; }

		/// <summary>
		/// Shares the public error type; the mapper copies its code and message into a new
		/// instance.
		/// </summary>
		public LogicAppOperationError error { get; set; }

		public List<LogicAppRepetitionIndexApiResult> repetitionIndexes { get; set; }

	}
}
