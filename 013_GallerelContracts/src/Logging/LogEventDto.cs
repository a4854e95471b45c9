using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using Gallerel.Contracts.Logging.Validation;

namespace Gallerel.Contracts.Logging
{
    /// <summary>
    /// <para>Contains information about an BizTalk event / Azure Functions event.</para>
    /// </summary>
    [Serializable]
    public class LogEventDto
    {
        /// <summary>
        /// The Log Agent value id.
        /// </summary>
        [Required]
        public int LogAgentValueId { get; set; }

        /// <summary>
        /// The end point name.
        /// </summary>
        [Required]
        [StringLength(1024)]
        public string EndPointName { get; set; }
        
        /// <summary>
        /// <para>The end point URI.</para>
        /// <example>
        /// File Input: file:///c:/in/**/*.xml
        /// File Output: file:///c:/out/a*.xml
        /// </example>
        /// </summary>
        [Required]
        [StringLength(4000)]
        public string EndPointUri { get; set; }

        /// <summary>
        /// The end point direction.
        /// </summary>
        [Required]
        public LogEventEndPointDirectionDto EndPointDirection { get; set; } // EndpointDirection

        /// <summary>
        /// <para>The end point type id. If type is not found in the database the Log Receipt Api will return BadRequest.</para>
        /// <para>If this is unknown at time of persist call {LogEventEndPointTypeDto.Unknown}.</para>
        /// </summary>
        [Required]
        public LogEventEndPointTypeDto EndPointTypeId { get; set; }

        /// <summary>
        /// <para>The message type name.</para>
        /// <para>If this is unknown at time of persis call {OriginalMessageTypeName.UnKnown}.</para>
        /// </summary>
        /// <example>
        /// Message Type name for BizTalk example: http://schemas.microsoft.com/BizTalk/EDI/X12/2006#850
        /// </example>
        [Required]
        [StringLength(512)]
        public string OriginalMessageTypeName { get; set; } // MessageType

        /// <summary>
        /// The Event Direction.
        /// </summary>
        public LogEventEventDirectionDto? EventDirection { get; set; }

        /// <summary>
        /// Logging Date and Time.
        /// </summary>
        [Required]
        public DateTimeOffset LogDateTime { get; set; } // LogDate

        /// <summary>
        /// <para>The Processing User.</para>
        /// <para>BizTalk: %MessageContext.User%</para>
        /// </summary>
        [StringLength(128)]
        public string ProcessingUser { get; set; } // UserID

        /// <summary>
        /// <para>The Sequence No of the Event being logged. Used for detecting outgoing composite messages.</para>
        /// </summary>
        public Int64 SequenceNo { get; set; }

        /// <summary>
        /// <para>The Event Number of the Event being logged.</para>
        /// </summary>
        public Int64 EventNumber { get; set; }

        /// <summary>
        /// <para>Optional logging information. Several different info can be logged in this field:</para>
        /// <para>Error Description if event contains an exception.</para>
        /// <para>Free fitting text that will be useful for troubleshooting this event. It could be an order no, an invoice no etc.</para>
        /// <para>Just some information/statistics about the event.</para>
        /// <para>e.g. the Create SMTP message task will log 'Subject: Test email'.</para>
        /// </summary>
        /// <example>
        /// Exceptions thrown are logged in the LogText field.
        /// </example>
        public string LogText { get; set; }
        
        /// <summary>
        /// <para>You can supply a free fitting string that later can be used in a search.</para>
        /// <para>In BizTalk, it can be logged from %MessageContext.InterchangeID%</para>
        /// </summary>
        public string ApplicationInterchangeId { get; set; }

        /// <summary>
        /// <para>The LocalInterchangeId is used when a Main Message spawns n Child Messages. To be able to track "what has happened with a Main Message" by tracking all spawned childs, a collection of LocalInterchangeId's are maintained.</para>
        /// </summary>
        public Guid? LocalInterchangeId { get; set; } // LocalInterchangeId

        /// <summary>
        /// <para>If you supply your application log-level, Custom Reports can be generated to display log entries depending on the Dropdown-selected log level.</para>
        /// <para>Off (0): No log events will be logged.</para>
        /// <para>Fatal (1): Fatal log events will be logged.</para>
        /// <para>Error (2): Error and Fatal log events will be logged.</para>
        /// <para>Warn (3): Warning, Error and Fatal log events will be logged.</para>
        /// <para>Info (4): Info, Warning, Error and Fatal log events will be logged.</para>
        /// <para>Debug (5): Debug, Info, Warning, Error and Fatal log events will be logged.</para>
        /// <para>Trace (6): Trace, Debug, Info, Warning, Error and Fatal log events will be logged.</para>
        /// </summary>
        public int LogStatus { get; set; }  // LogStatus

        /// <summary>
        /// <para>The name of the business service/process the application is part of.</para>
        /// <para>It makes it so much easier to find the Report you are looking for if you maintain the business service/process name.</para>
        /// <para>In BizTalk, it can be logged from %ApplicationName%.</para>
        /// <para>Make sure that the name of the business service is set properly inside ApplicationInformationStore(AIS) module.</para>
        /// <para>Please check the documentation for more information about the BizTalk AIS module.</para>
        /// <para>Other processes (File Agent, Mule) uses the ServiceName from its SourceInformationStore property file.</para>
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// The name of the Machine the Event was logged on.
        /// </summary>
        /// <example>
        /// In BizTalk, it can be logged from %BizTalkServerGroupName%. (Optional).
        /// It DOES make it easier to figure out in which of several production machines/BizTalk servers the event was logged.
        /// </example>
        [StringLength(255)]
        public string ProcessingMachineName { get; set; }  // source

        /// <summary>
        /// The name of the Module that logged the event.
        /// </summary>
        /// <example>
        /// In BizTalk it will be the full name of the orchestration.
        /// </example>
        [StringLength(512)]
        public string ProcessingModuleName { get; set; } // processing_site or OrchestrationName

        /// <summary>
        /// <para>Name of the type of module that logged the event e.g. orchestration, receive pipeline or send pipeline.</para>
        /// <para>BizTalk: %MessageContext.ServiceType%</para>
        /// </summary>
        /// <example>
        /// In BizTalk: Microsoft.XLANGs.BizTalk.Orchestration, Microsoft.XLANGs.BizTalk.Orchestration, Version=3.0.1.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35
        /// </example>
        [StringLength(512)]
        public string ProcessingModuleType { get; set; } // processing_type

        /// <summary>
        /// The instance of the Module that logged the event (e.g GUID).
        /// </summary>
        /// <example>
        /// In BizTalk: %MessageContext.ServiceID%
        /// </example>
        public Guid? ServiceInstanceActivityId { get; set; } // activity_id

        /// <summary>
        /// The time taken for a Send to complete. Value on the same service instance.
        /// Unit is in seconds.
        /// </summary>
        /// <example>Time to protocol send/upload.</example>
        public int? ProcessingTime { get; set; }

        /// <summary>
        /// <para>The Event body.</para>
        /// <para>Body size limits: Maximum 2MB is allowed.</para>
        /// </summary>
        public byte[] Body { get; set; }

        /// <summary>
        /// <para>The Event bodies.</para>
        /// <para>Cannot exceed 4MB. That's the sum of all bodies.</para>
        /// </summary>
        public List<byte[]> Bodies { get; set; }

        /// <summary>
        /// <para>Collection of event info on key, value format.</para>
        /// </summary>
        public IDictionary<string, string> Context { get; set; }

        /// <summary>
        /// Serialize current object to JSON.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Serializes with the default System.Text.Json options, so property names keep their
            // PascalCase spelling.
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Validate that the event contains information that is needed in order to be processed by API.
        /// </summary>
        /// <param name="errorMessages"></param>
        /// <returns></returns>
        public Boolean IsValid(out List<LogReceiptErrorMessageDto> errorMessages)
        {
            // Runs the DataAnnotations checks first ([Required], [StringLength]), then adds the
            // date rule below to the same list.
            errorMessages = ValidationHelperDto.ValidateItem(this);

            // The offset is zero, so the bounds are UTC instants. An event at 1989-12-31 23:00
            // -02:00 is 1990-01-01 01:00Z and passes. A default(DateTimeOffset) (year 1) fails,
            // which is how a missing date gets reported, since [Required] does not flag a value
            // type.
            if (LogDateTime < new DateTimeOffset(1990, 1, 1, 0, 0, 0, new TimeSpan()) ||
                LogDateTime > new DateTimeOffset(9999, 12, 12, 23, 59, 59, new TimeSpan()))
            {
                errorMessages.Add(new LogReceiptErrorMessageDto
                {
                    Title = nameof(LogDateTime),
                    Message = $"The {nameof(LogDateTime)} field is required and must be between 1990-01-01 00:00:00Z and 9999-12-12 23:59:59Z",
                });
            }

            // If any errors, validation has failed.
            if (errorMessages.Count > 0)
            {
                // Any single message from either check makes the event invalid.
                return false;
            }

            return true;
        }
    }
}
