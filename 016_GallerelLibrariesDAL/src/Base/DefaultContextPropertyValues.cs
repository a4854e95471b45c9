using System;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using Dapper;

namespace Gallerel.Libraries.DAL.Base
{
    /// <summary>
    /// Field values are plain public data, so a default instance has zero ids and null strings.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public struct DefaultContextPropertyValues
    {
        /// <summary>
        /// The triggering Car (Complete Service Instance) CorrelationIdGuid (ex AckMessageID)
        /// </summary>
        public Guid InterchangeIdGuid;

        /// <summary>
        /// The triggering Car (Complete Service Instance).
        /// </summary>
        public int? InterchangeId;

        /// <summary>
        /// The nullable ids may be null; the non-nullable MessageTypeId and EndPointId default to
        /// zero.
        /// </summary>
        public int? IntegrationId;

        public int? ApplicationId;

        public int MessageTypeId;

        public string LogText;

        public long? LogStatus;

        public int? SourceId;

        public int? DestinationId;

        public string ApplicationInterchangeId;

        public string ProcessingServerName;

        public string ProcessName;

        public string ProcessingModuleName;

        public string ProcessingModuleType;

        /// <summary>
        /// ProcessingTime is nullable so that null can stand for no reported time.
        /// </summary>
        public int? ProcessingTime;

        /// <summary>
        /// The Activity (ServiceBus) Or ThreadId (BizTalk) running the Service Instance.
        /// </summary>
        public Guid ServiceInstanceActivityId;

        /// <summary>
        /// EndPointId is non-nullable, so it holds zero unless set explicitly.
        /// </summary>
        public int EndPointId;

        public Model.Log.ProcessingState ProcessingState;

        public string EventDescription;

        public string LogLevel;
    }
}
