/*
 * Holds one Logic App run and its operations, built by LogicAppRunApiResult.ConvertToLogicAppRun.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
    [Serializable]
    public class LogicAppRun
    {
        public LogicAppRun()
        {
			// A new run starts with an empty, non-null operations list.
			operations = new List<LogicAppOperation>();
		}
		public string name;
		public string id;
		public DateTime startTime;
		public DateTime? endTime;
		public string correlationId;
		public string status;
		public string errorCode;
		public string errorMessage;
		/// <summary>
		/// Indented JSON of the whole API result the run was mapped from.
		/// </summary>
		public string raw;
		public List<LogicAppOperation> operations { get; set; }
	}
}
