/*
 * Flat record of one logged event, given to custom field plugins inside an EventMessage; it holds
 * only auto-properties, with no logic or validation.
 */
using System;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    public class Event
    {
        /// <summary>
        /// A Guid is a value type, so an unset id is Guid.Empty rather than null.
        /// </summary>
        public Guid EventId
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to DateTime.MinValue if never assigned; the DateTimeKind is not fixed here.
        /// </summary>
        public DateTime LogDateTime
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as a long, like EventNumber and LogStatusId, so values beyond the int range fit.
        /// </summary>
        public long SequenceNo
        {
            get;
            set;
        }

        public int AgentSourceId
        {
            get;
            set;
        }

        public int AgentCategoryId
        {
            get;
            set;
        }

        public long EventNumber
        {
            get;
            set;
        }

        public Guid MessageGuid
        {
            get;
            set;
        }

        public int MessageTypeId
        {
            get;
            set;
        }

        public string OriginalMessageTypeName
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a missing size stays null instead of reading as 0.
        /// </summary>
        public int? Size
        {
            get;
            set;
        }

        public string LogText
        {
            get;
            set;
        }

        public ProcessingState ProcessingState
        {
            get;
            set;
        }

        public long LogStatusId
        {
            get;
            set;
        }

        public int ReceiptStatusId
        {
            get;
            set;
        }


        public bool IsDeleted
        {
            get;
            set;
        }

        public Guid ServiceInstanceActivityId
        {
            get;
            set;
        }

        public long ServiceInstanceSequenceNo
        {
            get;
            set;
        }

        public string ProcessingMachineName
        {
            get;
            set;
        }

        public string ProcessName
        {
            get;
            set;
        }

        public string ProcessingModuleName
        {
            get;
            set;
        }

        public string ProcessingModuleType
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable like Size, so an unknown processing time stays apart from zero.
        /// </summary>
        public int? ProcessingTime
        {
            get;
            set;
        }

        /// <summary>
        /// A free-form string, unlike LocalInterchangeId below, which is a Guid.
        /// </summary>
        public string ApplicationInterchangeId
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to Guid.Empty when unset, like the other Guid properties.
        /// </summary>
        public Guid LocalInterchangeId
        {
            get;
            set;
        }

        public string EndpointUri
        {
            get;
            set;
        }

        public string EndpointName
        {
            get;
            set;
        }

        /// <summary>
        /// A plain int with no enum attached, so any integer is accepted.
        /// </summary>
        public int EndpointDirection
        {
            get;
            set;
        }

        public int EndpointId
        {
            get;
            set;
        }
    }
}
