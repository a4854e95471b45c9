namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// 🔑 Provides a list of valid filter names of EventDetails.
    /// </summary>
    public static class EventDetailNames
    {
        // ===== Event Identification =====
        public const string SequenceNo = "SequenceNo";

        // ===== Context & Endpoint Information =====
        public const string EndPointDirection = "EndPointDirection";
        /// <summary>
        /// The string values are the filter names themselves, so changing one changes which name is
        /// accepted as valid, even if the constant keeps its identifier.
        /// </summary>
        public const string EventDirection = "EventDirection";
        public const string EndPointName = "EndPointName";
        public const string EndPointURI = "EndPointURI";
        public const string EventNumber = "EventNumber";

        // ===== Correlation Identifiers =====
        public const string LocalInterchangeId = "LocalInterchangeId";
        /// <summary>
        /// Kept apart from LocalInterchangeId and from ApplicationInterchangeId further down; the
        /// three are distinct correlation filters.
        /// </summary>
        public const string AgentSourceId = "AgentSourceId";

        // ===== Logging Details =====
        public const string LogDateTime = "LogDateTime";
        /// <summary>
        /// Filters on the numeric status; the values follow LogStatusCodeType, 0 for None up to 4
        /// for Error.
        /// </summary>
        public const string LogStatusId = "LogStatusId";
        public const string LogText = "LogText";

        // ===== Message Metadata =====
        public const string OriginalMessageTypeName = "OriginalMessageTypeName";
        public const string MessageTypeName = "MessageTypeName";

        // ===== Processing Details =====
        public const string ProcessName = "ProcessName";
        public const string ProcessingMachineName = "ProcessingMachineName";
        public const string ProcessingModuleName = "ProcessingModuleName";
        public const string ProcessingState = "ProcessingState";
        public const string ProcessingTime = "ProcessingTime";
        public const string ProcessingModuleType = "ProcessingModuleType";
        public const string ProcessingUser = "ProcessingUser";

        // ===== Service Instance Tracking =====
        public const string ServiceInstanceActivityId = "ServiceInstanceActivityId";
        /// <summary>
        /// Size sits under service instance tracking but is a separate filter from the activity id.
        /// </summary>
        public const string Size = "Size";

        // ===== Correlation Identifiers =====
        public const string ApplicationInterchangeId = "ApplicationInterchangeId";
        /// <summary>
        /// A second correlation group; the filter name does not depend on where the constant sits.
        /// </summary>
        public const string ServiceInstanceSequenceNo = "ServiceInstanceSequenceNo";

        // ===== Receipt & Status =====
        public const string ReceiptStatusId = "ReceiptStatusId";
        public const string MessageGuid = "MessageGuid";

        /// <summary>
        /// 🔑 Unique identifier of the processed Event, that points to the physical log through the Gallerel MessagePump.
        /// </summary>
        public const string EventId = "EventId";
    }
}
