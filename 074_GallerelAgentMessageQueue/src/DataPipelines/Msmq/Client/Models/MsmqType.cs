namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models
{
    /// <summary>
    /// This enum is used to determine what type of MSMQ queue is being passed in on an request.    
    /// </summary>
    /// <remarks>
    /// None is needed if the queue being passed in is publib, and only the requester has knowledge of the queue name, and is not aware of the queue type.
    /// </remarks>
    public enum MsmqType
    {
        /// <summary>
        /// MSMQ private queue.
        /// </summary>
        Private,
        /// <summary>MSMQ Public Queue.</summary>
        Public,
        /// <summary>MSMQ System Queue.</summary>
        System,
        /// <summary>Use MSMQ Client to find the queue and return the type to the client.</summary>
        None
    }
}
