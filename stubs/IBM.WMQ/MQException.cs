// Stand-in for IBM.WMQ.MQException (IBM MQ .NET client, not served): a completion code and a reason code.
using System.Collections.Generic;

namespace IBM.WMQ
{
    public class MQException : Exception
    {
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>
        {
            { MQC.MQRC_HCONN_ERROR, "MQRC_HCONN_ERROR" },
            { MQC.MQRC_NO_MSG_AVAILABLE, "MQRC_NO_MSG_AVAILABLE" },
            { MQC.MQRC_Q_MGR_NOT_AVAILABLE, "MQRC_Q_MGR_NOT_AVAILABLE" },
            { MQC.MQRC_PROPERTY_NOT_AVAILABLE, "MQRC_PROPERTY_NOT_AVAILABLE" },
            { MQC.MQRC_HOST_NOT_AVAILABLE, "MQRC_HOST_NOT_AVAILABLE" }
        };

        /// <summary>
        /// Only the five reason codes in Names get a name in the message, as "MQRC_NO_MSG_AVAILABLE
        /// (2033)"; any other, such as 2085, gives just the number.
        /// </summary>
        public MQException(int completionCode, int reasonCode)
            : base(Names.TryGetValue(reasonCode, out var name) ? $"{name} ({reasonCode})" : reasonCode.ToString())
        {
            CompletionCode = completionCode;
            ReasonCode = reasonCode;
        }

        public int CompletionCode { get; }

        public int ReasonCode { get; }

        public int Reason => ReasonCode;

        public int CompCode => CompletionCode;
    }
}
