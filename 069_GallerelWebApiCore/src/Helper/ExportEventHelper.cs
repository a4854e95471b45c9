/*
 * Converts a v4 flow event, its body bytes and an optional context dictionary into a LogEvent
 * contract in one static call. The context is copied, and null values become empty strings. For
 * three default schema type names, an entry is added that asks the receiver to take the message
 * type from the body. The event direction is masked before every field is mapped onto the
 * contract.
 */
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using System.Collections.Generic;

namespace Gallerel.WebAPICore.Helper
{
    internal class ExportEventHelper
    {
        /// <summary>
        /// This function returns the model converted to the latest contract for RestApi to work with.
        /// </summary>
        /// <param name="e">Our v4 Model for log event</param>
        /// <param name="body">Byte Array for Body</param>
        /// <param name="contextIn">Dictionary with context</param>
        internal static LogEvent GetModelToRestApiContract(FlowEventDetailsEvent e, byte[] body, IDictionary<string, string> contextIn)
        {
            // Stays null when no context is passed and the message type is not one of the three
            // schema types, so the contract then carries no context at all.
            IDictionary<string, string> context = null;
            LogEventEventDirection? eventDirection;

            if (contextIn != null)
            {
                context = new Dictionary<string, string>();

                foreach (var c in contextIn)
                {
                    // Keys come from a dictionary, so Add cannot hit a duplicate here; null values
                    // are stored as empty strings so the contract holds no null entries.
                    context.Add(c.Key, c.Value ?? "");
                }
            }

            if (e.OriginalMessageTypeName == DefaultUrlSchemaTypes.Unparsed || e.OriginalMessageTypeName == DefaultUrlSchemaTypes.Serialized ||
                e.OriginalMessageTypeName == DefaultUrlSchemaTypes.BizTalkEnvelopeSchema)
            {
                if (context == null)
                {
                    context = new Dictionary<string, string>();
                }

                // An entry the caller already supplied is kept as it is rather than overwritten.
                if (!context.ContainsKey(DefaultContextProperties.MessageTypeExtractFromBody))
                {
                    context.Add(DefaultContextProperties.MessageTypeExtractFromBody, bool.TrueString);
                }
            }

            if (e.EventDirection != null)
            {
                const LogEventEventDirection end = LogEventEventDirection.EndpointTypeInformation;
                // Only the bits the incoming value shares with EndpointTypeInformation survive, so
                // the result can be zero but is never null in this branch.
                eventDirection = end & (LogEventEventDirection)e.EventDirection.Value;
            }
            else
            {
                eventDirection = null;
            }

            // The enum and int casts are unchecked, so a number matching no named member passes
            // through unchanged; an empty ServiceInstanceActivityId guid is sent as null.
            LogEvent contract = new LogEvent
            {
                LogDateTime = e.LogDateTime.UtcDateTime,
                LogAgentValueId = (int)e.AgentSourceId,
                EndPointName = e.EndpointName,
                EndPointUri = e.EndpointUri,
                EndPointTypeId = (LogEventEndPointType)e.EndpointTypeId,
                EndPointDirection = (LogEventEndPointDirection)e.EndpointDirection,
                OriginalMessageTypeName = e.OriginalMessageTypeName,
                EventDirection = eventDirection,
                EventNumber = e.EventNumber,
                LogText = e.LogText,
                ServiceInstanceActivityId = e.ServiceInstanceActivityId == System.Guid.Empty ? null : e.ServiceInstanceActivityId,
                SequenceNo = e.SequenceNo,
                LogStatus = (int)e.LogStatusId,
                ProcessingMachineName = e.ProcessingMachineName,
                ProcessName = e.ProcessName,
                ProcessingModuleName = e.ProcessingModuleName,
                ProcessingModuleType = e.ProcessingModuleType,
                ApplicationInterchangeId = e.ApplicationInterchangeId,
                LocalInterchangeId = e.LocalInterchangeId,
                ProcessingTime = e.ProcessingTime,
                Body = body,
                Context = context
            };

            return contract;
        }
    }
}
