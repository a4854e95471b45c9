using System;
using System.IO;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Types;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Event are the main logging entity of Gallerel
    /// </summary>
    [Serializable()]
    public class Event : Gallerel.Libraries.Model.Log.Interfaces.LogCreatedChangedItem
    {
        /// <summary>
        /// Unique ID for this event
        /// </summary>
        public System.Guid EventId { get; set; }

        /// <summary>
        /// Datetimeoffset when this event was created on the machine or server.
        /// </summary>
        public System.DateTimeOffset LogDateTime { get; set; }

        /// <summary>
        /// Sequence number to generate the event number per source and category based on current sequence number.
        /// </summary>
        public long SequenceNo { get; set; }

        /// <summary>
        /// Define the source of this event. This data is sent by the API as part of the header.
        /// </summary>
        public long AgentSourceId { get; set; }

        /// <summary>
        /// The agent category is defined within the API as an extended configuration.
        /// </summary>
        public int AgentCategoryId { get; set; }

        /// <summary>
        /// The automatically generated event number fetches the agent sequence number for the specified source and category.
        /// </summary>
        public long EventNumber { get; set; }

        /// <summary>
        /// The Interchange ID used in a Biztalk processing environment - depends on the AgentCategoryId to make sense at all.
        /// </summary>
        public Nullable<Guid> MessageGuid { get; set; }
        /// <summary>
        /// How many Interchange IDs does this event have?
        /// </summary>
        public Nullable<int> NumberOfMessageBodies { get; set; }

        /// <summary>
        /// Which message was processed.
        /// </summary>
        public int MessageTypeId { get; set; }

        /// <summary>
        /// The original MessageTypeName as being delivered.
        /// </summary>
        public string OriginalMessageTypeName { get; set; }

        /// <summary>
        /// The name of the message definition - readable value.
        /// </summary>
        public string MessageTypeName { get; set; }

        /// <summary>
        /// The size of the MessageBody, if any.
        /// </summary>
        public Nullable<long> Size { get; set; }

        /// <summary>
        /// Description text.
        /// </summary>
        public string LogText { get; set; }

        /// <summary>
        /// The processing state - success, warning, error, informational.
        /// </summary>
        public ProcessingState ProcessingState { get; set; }

        /// <summary>
        /// Write-only int entry point for ProcessingState. With no getter, Newtonsoft.Json never
        /// writes it out. Enum.Parse on a numeric string accepts any integer, so 42 becomes
        /// (ProcessingState)42 without an error.
        /// </summary>
        public int ProcessingStateValue
        {
            set { this.ProcessingState = (ProcessingState)Enum.Parse(typeof(ProcessingState), value.ToString()); }
        }

        /// <summary>
        /// Pointer to the LogStatusCode.
        /// </summary>
        public long LogStatusId { get; set; }
        /// <summary>
        /// Define the current status of this log item.
        /// </summary>
        public LogStatusCode LogStatusCode { get; set; }

        /// <summary>
        /// Receipt status - sent to external systems.
        /// </summary>
        public int ReceiptStatusId { get; set; }

        /// <summary>
        /// Soft deleted
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// A unique ID - parent and child can share the same activity id.
        /// </summary>
        public Guid ServiceInstanceActivityId { get; set; }

        /// <summary>
        /// Use this to define parent and child relations.
        /// </summary>
        public long ServiceInstanceSequenceNo { get; set; }

        /// <summary>
        /// Machine name that is executing the processing.
        /// </summary>
        public string ProcessingMachineName { get; set; }

        /// <summary>
        /// The name of the process. 
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// The name of the processing module that is executing or was executed.
        /// </summary>
        public string ProcessingModuleName { get; set; }

        /// <summary>
        /// The type of source that initiated the processing.
        /// </summary>
        public string ProcessingModuleType { get; set; }

        /// <summary>
        /// How long did this processing module take in milliseconds.
        /// </summary>
        public Nullable<int> ProcessingTime { get; set; }

        /// <summary>
        /// Some source types use an Application Interchange ID.
        /// </summary>
        public string ApplicationInterchangeId { get; set; }

        /// <summary>
        /// For Biztalk etc, the internal MessageID is stored.
        /// </summary>
        public Nullable<Guid> LocalInterchangeId { get; set; }

        /// <summary>
        /// The actual endpoint "Protocol/Path" or "Protocol/QueueName".
        /// </summary>
        public string EndpointUri { get; set; }

        /// <summary>
        /// Name of the endpoint.
        /// </summary>
        public string EndpointName { get; set; }

        /// <summary>
        /// What's the endpoint direction: In or Out
        /// </summary>
        public int EndpointDirection { get; set; }

        /// <summary>
        /// What's the Endpoint Id?
        /// </summary>
        public int EndpointId { get; set; }

        /// <summary>
        /// The Endpoint Type pointer.
        /// </summary>
        public int EndpointTypeId { get; set; }

        /// <summary>
        /// Nullable, so an event with no known direction keeps null rather than the enum's zero
        /// value.
        /// </summary>
        public Nullable<EventDirection> EventDirection { get; set; }

        /// <summary>
        /// Identity is EventId alone, matching EventComparer.
        /// </summary>
        public override Guid? GetItemId()
        {
            return EventId;
        }
        /// <summary>
        /// Identifies this item as an event among the log item kinds.
        /// </summary>
        public override Types.LogItemTypes GetLogItemType()
        {
            return LogItemTypes.Event;
        }
        /// <summary>
        /// The user that initiated/performed this task.
        /// </summary>
        public string ProcessingUser { get; set; }

        /// <summary>
        /// True when at least one message body is stored for this event (NumberOfMessageBodies above zero).
        /// </summary>
        public bool HasStoredMessageBody() => NumberOfMessageBodies > 0;
    }
}
