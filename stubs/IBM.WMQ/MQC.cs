// Stand-in for IBM.WMQ.MQC (IBM MQ .NET client, not served): the constants the callers and MQHandler use.
namespace IBM.WMQ
{
    /// <summary>
    /// Only a subset of the IBM client's MQC constants is defined here, so code that uses any other
    /// name from that class does not compile against this stub.
    /// </summary>
    public static class MQC
    {
        // Connection properties
        public const string HOST_NAME_PROPERTY = "hostname";
        public const string PORT_PROPERTY = "port";
        public const string CHANNEL_PROPERTY = "channel";
        public const string CONNECTION_NAME_PROPERTY = "connectionName";
        public const string USER_ID_PROPERTY = "userID";
        public const string PASSWORD_PROPERTY = "password";
        public const string TRANSPORT_PROPERTY = "transport";
        public const string TRANSPORT_MQSERIES_MANAGED = "MQSeries Managed Client";
        public const string TRANSPORT_MQSERIES_XACLIENT = "MQSeries XA Client";
        public const string SSL_CIPHER_SPEC_PROPERTY = "SSLCipherSpec";
        public const string SSL_CERT_STORE_PROPERTY = "SSLCertStore";
        public const string SSL_PEER_NAME_PROPERTY = "SSLPeerName";
        public const string CERT_LABEL_PROPERTY = "CertificateLabel";

        // Completion and reason codes
        public const int MQCC_OK = 0;
        public const int MQCC_FAILED = 2;
        public const int MQRC_GET_INHIBITED = 2016;
        public const int MQRC_HCONN_ERROR = 2018;
        public const int MQRC_NO_MSG_AVAILABLE = 2033;
        public const int MQRC_Q_MGR_NOT_AVAILABLE = 2059;
        public const int MQRC_UNKNOWN_OBJECT_NAME = 2085;
        public const int MQRC_PROPERTY_NOT_AVAILABLE = 2471;
        public const int MQRC_HOST_NOT_AVAILABLE = 2538;
        public const int MQRCCF_CHL_STATUS_NOT_FOUND = 3065;

        // Open, get and put options
        public const int MQOO_INPUT_AS_Q_DEF = 1;
        public const int MQOO_BROWSE = 8;
        public const int MQOO_OUTPUT = 16;
        public const int MQOO_INQUIRE = 32;
        public const int MQOO_FAIL_IF_QUIESCING = 8192;
        public const int MQGMO_NO_WAIT = 0;
        public const int MQGMO_BROWSE_FIRST = 16;
        public const int MQGMO_BROWSE_NEXT = 32;
        public const int MQGMO_FAIL_IF_QUIESCING = 8192;
        public const int MQPMO_FAIL_IF_QUIESCING = 8192;
        public const int MQMO_NONE = 0;
        public const int MQMO_MATCH_MSG_ID = 1;

        // Message descriptor
        public static readonly byte[] MQMI_NONE = new byte[24];
        public static readonly byte[] MQCI_NONE = new byte[24];
        public const int MQPER_NOT_PERSISTENT = 0;
        public const int MQPER_PERSISTENT = 1;
        public const int MQPER_PERSISTENCE_AS_Q_DEF = 2;
        public const string MQFMT_STRING = "MQSTR   ";

        // PCF commands and their parameters
        public const int MQCMD_INQUIRE_Q = 13;
        public const int MQCMD_INQUIRE_CHANNEL = 25;
        public const int MQCMD_INQUIRE_CHANNEL_STATUS = 42;
        public const int MQCMD_INQUIRE_LISTENER = 98;
        public const int MQCMD_INQUIRE_LISTENER_STATUS = 99;
        public const int MQCMD_INQUIRE_TOPIC = 177;
        public const int MQCMD_INQUIRE_TOPIC_STATUS = 183;
        public const int MQIA_CURRENT_Q_DEPTH = 3;
        public const int MQIA_INHIBIT_GET = 9;
        public const int MQIA_INHIBIT_PUT = 10;
        public const int MQIA_MAX_Q_DEPTH = 15;
        public const int MQIA_Q_TYPE = 20;
        public const int MQIA_INHIBIT_PUB = 181;
        public const int MQIA_BASE_TYPE = 193;
        public const int MQIA_SUB_COUNT = 204;
        public const int MQCA_BASE_Q_NAME = 2002;
        public const int MQCA_Q_DESC = 2013;
        public const int MQCA_Q_NAME = 2016;
        public const int MQCA_TOPIC_NAME = 2092;
        public const int MQCA_TOPIC_DESC = 2093;
        public const int MQCA_TOPIC_STRING = 2094;
        public const int MQCACH_CHANNEL_NAME = 3501;
        public const int MQCACH_DESC = 3502;
        public const int MQCACH_LISTENER_NAME = 3554;
        public const int MQCACH_LISTENER_DESC = 3555;
        public const int MQIACH_CHANNEL_TYPE = 1511;
        public const int MQIACH_CHANNEL_STATUS = 1527;
        public const int MQIACH_LISTENER_STATUS = 1599;
        public const int MQQT_LOCAL = 1;
        public const int MQQT_MODEL = 2;
        public const int MQQT_ALIAS = 3;
        public const int MQQT_REMOTE = 6;
        public const int MQQT_CLUSTER = 7;
        public const int MQQT_ALL = 1001;
        public const int MQQA_GET_INHIBITED = 1;
        public const int MQQA_PUT_INHIBITED = 1;
        public const int MQTA_PUB_INHIBITED = 1;
        public const int MQOT_TOPIC = 8;
        public const int MQCHT_CLNTCONN = 6;
        public const int MQCHS_INACTIVE = 0;
        public const int MQSVC_STATUS_RUNNING = 2;

        // Added for the IBM MQ agent 051
        public const int MQRC_CONNECTION_BROKEN = 2009;
        public const int MQRC_NOT_AUTHORIZED = 2035;
        public const int MQRC_PUT_INHIBITED = 2051;
        public const int MQRC_Q_MGR_STOPPING = 2162;
        public const int MQRC_CONNECTION_QUIESCING = 2202;
        public const int MQOO_INPUT_SHARED = 2;
        public const int MQGMO_WAIT = 1;
        public const int MQGMO_SYNCPOINT = 2;
        public const int MQGMO_ACCEPT_TRUNCATED_MSG = 64;
        public const int MQCMD_INQUIRE_Q_NAMES = 18;
        public const int MQCMD_INQUIRE_Q_STATUS = 41;
        public const int MQIA_USAGE = 12;
        public const int MQIA_OPEN_INPUT_COUNT = 17;
        public const int MQIA_OPEN_OUTPUT_COUNT = 18;
        public const int MQIA_BACKOUT_THRESHOLD = 22;
        public const int MQIA_SHAREABILITY = 23;
        public const int MQIACF_Q_ATTRS = 1002;
        public const int MQIACF_CHANNEL_ATTRS = 1015;
        public const int MQIACF_Q_STATUS_ATTRS = 1026;
        public const int MQIACF_OLDEST_MSG_AGE = 1227;
        public const int MQIACH_PORT = 1520;
        public const int MQCA_BACKOUT_REQ_Q_NAME = 2019;
        public const int MQCA_CLUSTER_NAME = 2029;
        public const int MQCACF_Q_NAMES = 3011;
        public const int MQCACH_XMIT_Q_NAME = 3505;
        public const int MQCACH_CONNECTION_NAME = 3506;
        public const int MQCACH_MCA_NAME = 3507;
        public const int MQCACH_IP_ADDRESS = 3566;
        public const int MQCHT_RECEIVER = 3;
        public const int MQCHT_REQUESTER = 4;
        public const int MQCHT_CLUSRCVR = 8;
        public const int MQCHT_SENDER = 1;
        public const int MQCHT_CLUSSDR = 9;
    }
}
