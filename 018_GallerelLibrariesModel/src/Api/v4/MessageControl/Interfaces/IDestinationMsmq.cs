namespace Gallerel.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    /// <summary>
    /// Marup interface for MSMQ
    /// </summary>
    public interface IDestinationMsmq : IDestinationBase
    {
        /// <summary>
        /// Gets or sets the message label.
        /// </summary>
        /// <value>The label.</value>
        string Label { get; set; }

        /// <summary>
        /// Gets or sets the queue.
        /// Represents non transactional queue.
        /// </summary>
        /// <value>The queue.</value>
        string Destination { get; set; }

        /// <summary>
        /// Gets or sets the flag if queue is transactional.
        /// </summary>
        /// <value>The Flag</value>
        bool Transactional { get; set; }
    }
}
