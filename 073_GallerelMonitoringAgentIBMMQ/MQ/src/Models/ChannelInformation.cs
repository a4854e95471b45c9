namespace Gallerel.Libraries.IBM.MQ.Models
{
    public class ChannelInformation
    {
        public string Name { get; set; }

        public ChannelType ChannelType { get; set; }

        /// <summary>
        /// Inactive when the queue manager holds no status for the channel.
        /// </summary>
        public ChannelInformationStatus Status { get; set; }
    }

    /// <summary>
    /// Channel types, numbered as the queue manager reports them.
    /// </summary>
    public enum ChannelType
    {
        Sender = 1,
        Server = 2,
        Receiver = 3,
        Requester = 4,
        ClientConnection = 6,
        ServerConnection = 7,
        ClusterReceiver = 8,
        ClusterSender = 9,
        Mqtt = 10,
        Amqp = 11
    }

    /// <summary>
    /// Channel states, numbered as the queue manager reports them.
    /// </summary>
    public enum ChannelInformationStatus
    {
        Inactive = 0,
        Binding = 1,
        Starting = 2,
        Running = 3,
        Stopping = 4,
        Retrying = 5,
        Stopped = 6,
        Requesting = 7,
        Paused = 8,
        Disconnected = 9,
        Initializing = 13,
        Switching = 14
    }

    public class ListenerInformation
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsRunning { get; set; }
    }

    /// <summary>
    /// A named message property and its value as text.
    /// </summary>
    public class MessageProperty
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
