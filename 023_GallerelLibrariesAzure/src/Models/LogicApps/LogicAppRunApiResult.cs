/*
 * Deserialized shape of one run and its mapping to the public LogicAppRun. ConvertToLogicAppRun
 * first stores the whole object as indented JSON in raw, then copies name and id. When properties
 * exist, it also copies times, status, correlation and error, and turns the trigger into an
 * operation. Actions are not added by this method.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
    [Serializable]
    internal class LogicAppRunApiResult
    {
        public LogicAppRunPropertiesApiResult properties { get; set; }
		public string id { get; set; }
		public string name { get; set; }
		public string type { get; set; }

        public LogicAppRun ConvertToLogicAppRun()
        {
            var logicAppRun = new LogicAppRun();

            // Serializing before any mapping keeps in raw everything that was deserialized,
            // including workflow and response, which LogicAppRun has no fields for.
            JToken jToken = JObject.FromObject(this);
            logicAppRun.raw = jToken.ToString(Formatting.Indented);

            logicAppRun.name = name;
            logicAppRun.id = id;
            
            // Without properties, startTime stays at its default value and operations keeps the
            // empty list from the constructor.
            if (this.properties != null)
            {
                logicAppRun.startTime = this.properties.startTime;
                logicAppRun.endTime = this.properties.endTime;
                logicAppRun.status = this.properties.status;
				// As in the action mapper, a run without a
				// correlation block leaves the correlation id null.
				logicAppRun.correlationId = this.properties.correlation?.clientTrackingId;
				
				if (this.properties.error != null)
				{
					logicAppRun.errorCode = this.properties.error.code;
					logicAppRun.errorMessage = this.properties.error.message;
                }

                // Replaces the constructor's list, so the trigger, when present, becomes the first
                // and only entry.
                logicAppRun.operations = new List<LogicAppOperation>();

                // The trigger gets no id, type or code; only the fields set below are filled.
                if (this.properties.trigger != null)
                {
                    var operation = new LogicAppOperation();

                    operation.name = this.properties.trigger.name;
                    operation.status = this.properties.trigger.status;
                    operation.startTime = this.properties.trigger.startTime;
                    operation.endTime = this.properties.trigger.endTime;
                    // A trigger without correlation leaves the tracking id null.
                    operation.trackingId = this.properties.trigger.correlation?.clientTrackingId;

                    // Link objects are reduced to their uri; a missing link leaves the field null.
                    if (this.properties.trigger.inputsLink != null)
                    {
                        operation.inputsLink = this.properties.trigger.inputsLink.uri;
                    }

                    if (this.properties.trigger.outputsLink != null)
                    {
                        operation.outputsLink = this.properties.trigger.outputsLink.uri;
                    }

                    logicAppRun.operations.Add(operation);
                }
            }

            return logicAppRun;
        }
    }
}
