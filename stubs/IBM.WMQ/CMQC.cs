// Stand-in for IBM.WMQ.CMQC, CMQCFC and MQConstants (IBM MQ .NET client, not served): the same constants as MQC
// under the class names the IBM MQ agent 051 uses.
namespace IBM.WMQ
{
    public static class CMQC
    {
        public const int MQOO_INPUT_AS_Q_DEF = MQC.MQOO_INPUT_AS_Q_DEF;
        public const int MQOO_BROWSE = MQC.MQOO_BROWSE;
        public const int MQOO_OUTPUT = MQC.MQOO_OUTPUT;
        public const int MQOO_FAIL_IF_QUIESCING = MQC.MQOO_FAIL_IF_QUIESCING;
        public const int MQGMO_NO_WAIT = MQC.MQGMO_NO_WAIT;
        public const int MQGMO_BROWSE_FIRST = MQC.MQGMO_BROWSE_FIRST;
        public const int MQGMO_BROWSE_NEXT = MQC.MQGMO_BROWSE_NEXT;
        public const int MQGMO_ACCEPT_TRUNCATED_MSG = MQC.MQGMO_ACCEPT_TRUNCATED_MSG;
        public const int MQGMO_FAIL_IF_QUIESCING = MQC.MQGMO_FAIL_IF_QUIESCING;
        public const int MQRC_GET_INHIBITED = MQC.MQRC_GET_INHIBITED;
        public const int MQRC_NO_MSG_AVAILABLE = MQC.MQRC_NO_MSG_AVAILABLE;
        public const int MQIA_INHIBIT_PUB = MQC.MQIA_INHIBIT_PUB;
        public const int MQIA_SUB_COUNT = MQC.MQIA_SUB_COUNT;
        public const int MQCA_TOPIC_NAME = MQC.MQCA_TOPIC_NAME;
        public const int MQCA_TOPIC_STRING = MQC.MQCA_TOPIC_STRING;
        public const int MQCA_TOPIC_DESC = MQC.MQCA_TOPIC_DESC;
        public const int MQCA_CHANNEL_NAME = MQC.MQCACH_CHANNEL_NAME;
        public const int MQCACH_CHANNEL_NAME = MQC.MQCACH_CHANNEL_NAME;
        public const int MQCACH_DESC = MQC.MQCACH_DESC;
        public const int MQCACH_XMIT_Q_NAME = MQC.MQCACH_XMIT_Q_NAME;
        public const int MQCACH_CONNECTION_NAME = MQC.MQCACH_CONNECTION_NAME;
        public const int MQCACH_MCA_NAME = MQC.MQCACH_MCA_NAME;
        public const int MQIACH_CHANNEL_TYPE = MQC.MQIACH_CHANNEL_TYPE;
        public const int MQIACH_CHANNEL_STATUS = MQC.MQIACH_CHANNEL_STATUS;
        public const int MQIACH_CHANNEL_ATTRS = MQC.MQIACF_CHANNEL_ATTRS;
        public const int MQCHT_RECEIVER = MQC.MQCHT_RECEIVER;
        public const int MQCHT_REQUESTER = MQC.MQCHT_REQUESTER;
        public const int MQCHT_CLNTCONN = MQC.MQCHT_CLNTCONN;
        public const int MQCHT_CLUSRCVR = MQC.MQCHT_CLUSRCVR;
        public const int MQCHT_SENDER = MQC.MQCHT_SENDER;
        public const int MQCHT_CLUSSDR = MQC.MQCHT_CLUSSDR;
    }

    public static class CMQCFC
    {
        public const int MQCMD_INQUIRE_Q = MQC.MQCMD_INQUIRE_Q;
        public const int MQCMD_INQUIRE_CHANNEL = MQC.MQCMD_INQUIRE_CHANNEL;
        public const int MQCMD_INQUIRE_CHANNEL_STATUS = MQC.MQCMD_INQUIRE_CHANNEL_STATUS;
        public const int MQCMD_INQUIRE_LISTENER = MQC.MQCMD_INQUIRE_LISTENER;
        public const int MQCMD_INQUIRE_LISTENER_STATUS = MQC.MQCMD_INQUIRE_LISTENER_STATUS;
        public const int MQCMD_INQUIRE_TOPIC = MQC.MQCMD_INQUIRE_TOPIC;
        public const int MQIACF_Q_ATTRS = MQC.MQIACF_Q_ATTRS;
        public const int MQIACH_CHANNEL_TYPE = MQC.MQIACH_CHANNEL_TYPE;
        public const int MQIACH_CHANNEL_STATUS = MQC.MQIACH_CHANNEL_STATUS;
        public const int MQIACH_LISTENER_STATUS = MQC.MQIACH_LISTENER_STATUS;
        public const int MQIACH_PORT = MQC.MQIACH_PORT;
        public const int MQCACH_LISTENER_NAME = MQC.MQCACH_LISTENER_NAME;
        public const int MQCACH_LISTENER_DESC = MQC.MQCACH_LISTENER_DESC;
        public const int MQCACH_IP_ADDRESS = MQC.MQCACH_IP_ADDRESS;
        public const int MQRCCF_CHL_STATUS_NOT_FOUND = MQC.MQRCCF_CHL_STATUS_NOT_FOUND;
        public const int MQSVC_STATUS_RUNNING = MQC.MQSVC_STATUS_RUNNING;
    }

    /// <summary>
    /// Eight constants, each taken from the MQC member of the same name, where the IBM client's
    /// MQConstants carries the full set.
    /// </summary>
    public static class MQConstants
    {
        public const int MQCMD_INQUIRE_LISTENER = MQC.MQCMD_INQUIRE_LISTENER;
        public const int MQCMD_INQUIRE_LISTENER_STATUS = MQC.MQCMD_INQUIRE_LISTENER_STATUS;
        public const int MQCACH_LISTENER_NAME = MQC.MQCACH_LISTENER_NAME;
        public const int MQCACH_LISTENER_DESC = MQC.MQCACH_LISTENER_DESC;
        public const int MQCACH_IP_ADDRESS = MQC.MQCACH_IP_ADDRESS;
        public const int MQIACH_PORT = MQC.MQIACH_PORT;
        public const int MQRC_UNKNOWN_OBJECT_NAME = MQC.MQRC_UNKNOWN_OBJECT_NAME;
        public const int MQSVC_STATUS_RUNNING = MQC.MQSVC_STATUS_RUNNING;
    }
}
