namespace Gallerel.MonitoringAgent.IBMMQ.Models
{
    /// <summary>
    /// Message Queue Category Enumerator
    /// </summary>
    public static class MessageQueueCategories
    {
        /// <summary>
        /// Queue Manager
        /// </summary>
        public static int WebSphereMqQueueManager => 1;

        /// <summary>
        /// Local queue
        /// </summary>
        public static int WebSphereMqLocalQueue => 2;

        /// <summary>
        ///  Alias queue
        /// </summary>
        public static int WebSphereMqAliasQueue => 3;

        /// <summary>
        /// Topic
        /// </summary>
        public static int WebSphereMqTopic => 4;

        /// <summary>
        /// Listener
        /// </summary>
        public static int WebSphereMqListener => 5;
        /// <summary>
        /// Channel
        /// </summary>
        public static int WebSphereMqChannel => 6;

        /// <summary>
        /// Client connection
        /// </summary>
        public static int WebSphereMqClientConnection => 7;

        /// <summary>
        /// Cluster queue
        /// </summary>
        public static int WebSphereMqClusterQueue => 8;

        /// <summary>
        /// Remote queue
        /// </summary>
        public static int WebSphereMqRemoteQueue => 9;

        /// <summary>
        /// Model queue
        /// </summary>
        public static int WebSphereMqModelQueue => 10;


    }

    /// <summary>
    /// Queue categories available in the monitoring agent
    /// </summary>
    public class MessageQueueCategoryName
    {
        /// <summary>
        /// Queue Manager
        /// </summary>
        public const string WebSphereMqQueueManager = "Queue Manager";
        /// <summary>
        /// Local queue
        /// </summary>
        public const string WebSphereMqLocalQueue = "Local Queue";
        /// <summary>
        ///  Alias queue
        /// </summary>
        public const string WebSphereMqAliasQueue = "Alias Queue";
        /// <summary>
        /// Cluster queue
        /// </summary>
        public const string WebSphereMqClusterQueue = "Cluster Queue";
        /// <summary>
        /// Remote queue
        /// </summary>
        public const string WebSphereMqRemoteQueue = "Remote Queue";
        /// <summary>
        /// Model queue
        /// </summary>
        public const string WebSphereMqModelQueue = "Model Queue";

        /// <summary>
        /// Topic
        /// </summary>
        public const string WebSphereMqTopic = "Topic";
        /// <summary>
        /// Listener
        /// </summary>
        public const string WebSphereMqListener = "Listener";
        /// <summary>
        /// Channel
        /// </summary>
        public const string WebSphereMqChannel = "Channel";
        /// <summary>
        /// Client connection
        /// </summary>
        public const string WebSphereMqClientConnection = "Client Connection";

    }
}
