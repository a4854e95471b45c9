namespace Gallerel.Libraries.Model.Api.v4.MessageControl
{
    /// <summary>
    /// Types of Destinations
    /// </summary>
    public enum MessageDestinationType
    {
        /// <summary>
        /// An unknown type
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// A destination pointing to a File
        /// </summary>
        File = 0,
        /// <summary>
        /// A destination pointing to a MSMQ
        /// </summary>
        MSMQ = 1,
        /// <summary>
        /// A destination pointing to a ActiveMQ server
        /// </summary>
        ActiveMQ = 2,
        /// <summary>
        /// A destination pointing to a Webhook
        /// </summary>
        Webhook = 3,
        Msmq = MSMQ,
        ActiveMq = ActiveMQ
    }
}
