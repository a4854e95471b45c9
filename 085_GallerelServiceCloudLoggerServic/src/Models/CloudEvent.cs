/*
 * Describes one log event and turns its raw string fields into values other code can use: a
 * numeric level, plus a direction and names derived from objectId. Logical ids are kept in a
 * dictionary for code. They reach XmlSerializer as an array of LogicalId pairs, because the
 * serializer cannot handle a Dictionary.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Service.CloudLoggerService.Models
{
    [Serializable]
    public class CloudEvent
    {
        public String applicationId { get; set; }
        public string hostName { get; set; }
        public string hostIp { get; set; }
        public string level { get; set; }
        public string objectId { get; set; }
        public string text { get; set; }
        public DateTime timestamp { get; set; }
        public string transactionId { get; set; }
        public string messageId { get; set; }
        public string integrationId { get; set; }
        public string contractId { get; set; }
        public string initialMessageId { get; set; }
        public string physicalId { get; set; }
        public string correlationId { get; set; }
        public string initialTimestamp { get; set; }
        public string messageSize { get; set; }
        public string transactionStatus { get; set; }
        public string sequence { get; set; }
        public string logicalId { get; set; }

        /// <summary>
        /// Hidden from XML; XMLDictionaryProxy carries its content instead.
        /// </summary>
        [XmlIgnore]
        public Dictionary<String, String> logicalIds { get; set; }

        /// <summary>
        /// Handle XML serialization of Dictionary<String,String>, one logicalIds element (type, value) per entry
        /// </summary>
        [XmlElement("logicalIds")]
        public LogicalId[] XMLDictionaryProxy
        {
            get
            {
                // A null dictionary yields a null array, so no logicalIds elements are written.
                if (logicalIds == null) { return null; }
                return logicalIds.Select(pair => new LogicalId { type = pair.Key, value = pair.Value }).ToArray();
            }
            set
            {
                // Rebuilds the dictionary from scratch; if two entries share a type, the later
                // value wins.
                logicalIds = new Dictionary<String, String>();
                foreach (var pair in value)
                {
                    logicalIds[pair.type] = pair.value;
                }
            }
        }

        /// <summary>
        /// Matches level names exactly and case-sensitively: DEBUG 0, INFO 1, WARN -1, ERROR -2,
        /// FATAL -3. Any other value, including null or "info", falls back to 0, the same as DEBUG.
        /// </summary>
        public long GetLevel()
        {
            if (level == "DEBUG")
                return 0;
            if (level == "INFO")
                return 1;
            if (level == "WARN")
                return -1;
            if (level == "ERROR")
                return -2;
            if (level == "FATAL")
                return -3;

            return 0;
        }

        /// <summary>
        /// Same result as GetEndPointName: objectId, or "Unknown" when it is blank.
        /// </summary>
        internal string GetEndPointUri()
        {
            if (string.IsNullOrWhiteSpace(objectId))
                return "Unknown";

            return objectId;
        }

        /// <summary>
        /// Takes the second dot-separated segment when the first is "wmqi" in any case, so
        /// "WMQI.Orders.In" gives "Orders". A single segment, another prefix or a blank objectId
        /// gives an empty string.
        /// </summary>
        internal string GetProcessName()
        {
            if (!string.IsNullOrWhiteSpace(objectId))
            {
                var objectName = objectId.Split('.');
                if (objectName.Count() > 1)
                {
                    if (objectName[0].ToLower() == "wmqi")
                    {
                        return objectName[1];
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns 0 for inbound, 1 for outbound and -2 when neither can be told. The last
        /// dot-separated segment is checked first for in/receive or out/send; Split always returns
        /// at least one element, so that test always runs. Otherwise the end of the whole string is
        /// checked case-insensitively: "OrderIN" gives 0, "checkout" gives 1 and "a.send2" gives
        /// -2.
        /// </summary>
        internal int GetEndPointDirection()
        {
            if (!string.IsNullOrWhiteSpace(objectId))
            {
                var sequenceArray = objectId.Split('.');
                if (sequenceArray.Length > 0)
                {
                        var lastIdentifier = sequenceArray[sequenceArray.Length - 1].ToLower();
                        if (lastIdentifier == "in" || lastIdentifier == "receive")
                        {
                            return 0; // In \ Receive
                        }
                        else if (lastIdentifier == "out" || lastIdentifier == "send")
                        {
                            return 1; // Out \ Send
                        }
                }

                // The length guards keep Substring from failing on strings shorter than the
                // suffix.
                if (objectId.Length > 1)
                {
                    var inId = objectId.Substring(objectId.Length - 2);
                    if (String.Compare("in", inId, true) == 0)
                    {
                        return 0; // In \ Receive
                    }

                    if (objectId.Length > 2) {

                        var outId = objectId.Substring(objectId.Length - 3);
                        if (String.Compare("out", outId, true) == 0)
                        {
                            return 1; // Out \ Send
                        }

                    }
                }
            }

            return -2;
        }

        internal string GetEndPointName()
        {
            if (string.IsNullOrWhiteSpace(objectId))
                return "Unknown";

            return objectId;
        }
    }
}
