/*
 * Deserialized shape of one action and its mapping to the public LogicAppOperation.
 * ConvertToLogicAppOperation first copies id, name and type. Only when properties is present does
 * it flatten timing, status, tracking, error, link uris and repetition indexes into that flat
 * object.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	[Serializable]
	internal class LogicAppOperationApiResult
	{
		public string id { get; set; }
		public string name { get; set; }
		public string type { get; set; }

		public LogicAppOperationPropertiesApiResult properties { get; set; }

		internal LogicAppOperation ConvertToLogicAppOperation()
		{
			var result = new LogicAppOperation
			{
				name = name,
				id = id,
				type = type,
			};

			// Without properties, the result keeps only id, name and type; every other field stays
			// null.
			if (properties != null)
			{

                result.startTime = properties.startTime;
                result.endTime = properties.endTime;
                result.code = properties.code;
                result.status = properties.status;
				// Takes actionTrackingId, not clientTrackingId, and is null when correlation is
				// absent.
				result.trackingId = properties.correlation?.actionTrackingId;
				result.trackedProperties = properties.trackedProperties;
				// The source is a non-nullable int, so a mapped operation always gets a value
				// here, 0 when it was never set.
				result.repetitionCount = properties.repetitionCount;

                if (properties.error != null)
                {
                    var error = new LogicAppOperationError
                    {
                        code = properties.error.code,
                        message = properties.error.message
                    };

                    result.error = error;
                }

                if (properties.inputsLink != null)
                {
                    result.inputsLink = properties.inputsLink.uri;
                }

                if (properties.outputsLink != null)
                {
                    result.outputsLink = properties.outputsLink.uri;
                }

                // An empty list is treated like a missing one and leaves repetition null; for
                // example, two indexes give a two-item list in the same order.
                if (properties.repetitionIndexes != null && properties.repetitionIndexes.Count > 0)
                {
                    result.repetition = new List<LogicAppOperationRepetition>();
                    properties.repetitionIndexes.ForEach(ri => { result.repetition.Add(new LogicAppOperationRepetition { itemIndex = ri.itemIndex, scopeName = ri.scopeName }); });
                }

            }

			return result;
		}
    }
}
