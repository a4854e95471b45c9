namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models
{
    /// <summary>
    /// Message System Type.
    /// </summary>
    public static class MessageSystemType
    {
        /// <summary>
        /// Gets the Queue text.
        /// </summary>
        /// <value>The Queue string constant.</value>
        public static string Queue { get { return "Queue"; } }

        /// <summary>
        /// Gets the Subscription text.
        /// </summary>
        /// <value>The Subscription string constant.</value>
        public static string Subscription { get { return "Subscription"; } }

        /// <summary>
        /// Gets the Topic text.
        /// </summary>
        /// <value>The Topic string constant.</value>
        public static string Topic { get { return "Topic"; } }
    }
}
