namespace Gallerel.Agent.Azure.Models.Data
{
    /// <summary>
    /// A message to post to a storage queue.
    /// </summary>
    public class QueueMessageData
    {
        public string QueueName { get; set; }

        public byte[] Message { get; set; }
    }
}
