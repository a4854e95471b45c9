namespace Gallerel.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    /// <summary>
    /// Kind of ActiveMQ destination. The temporary kinds are separate values from Queue and Topic.
    /// </summary>
    public enum ActiveMqDestinationType
    {
        /// <summary>
        /// Queue is 0, so an unset value means a queue.
        /// </summary>
        Queue = 0,
        Topic = 1,
        TemporaryQueue = 2,
        TemporaryTopic = 3
    }
    /// <summary>
    /// Mark up interface for ActiveMQ destinations
    /// </summary>
    public interface IDestinationActiveMq : IDestinationBase
    {
        /// <summary>
        /// Gets or sets the connection.
        /// </summary>
        /// <value>The connection.</value>
        string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        /// <value>The destination.</value>
        string Destination { get; set; }

        /// <summary>
        /// Gets or sets the message type of the destination.
        /// </summary>
        /// <value>The type of the destination.</value>
        ActiveMqDestinationType DestinationType { get; set; }
    }
}
