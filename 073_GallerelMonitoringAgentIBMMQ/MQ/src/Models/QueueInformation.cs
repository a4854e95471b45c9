namespace Gallerel.Libraries.IBM.MQ.Models
{
    /// <summary>
    /// A queue as the queue manager describes it. Properties is an AliasQueueProperties for an alias
    /// queue and a LocalQueueProperties for every other type (MaxDepth null where the type has none).
    /// </summary>
    public class QueueInformation
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public QueueType QueueType { get; set; }

        public QueueProperties Properties { get; set; }
    }

    /// <summary>
    /// The queue types, numbered as the queue manager reports them.
    /// </summary>
    public enum QueueType
    {
        Local = 1,
        Model = 2,
        Alias = 3,
        Remote = 6,
        Cluster = 7
    }

    public class QueueProperties
    {
        public bool AllowGetMessages { get; set; } = true;

        public bool AllowPutMessages { get; set; } = true;
    }

    public class LocalQueueProperties : QueueProperties
    {
        public int? MaxDepth { get; set; }
    }

    public class AliasQueueProperties : QueueProperties
    {
        public string BaseQueueName { get; set; }

        public BaseQueueTypeEnum BaseQueueType { get; set; }
    }

    /// <summary>
    /// What an alias queue resolves to, numbered as the queue manager's object types.
    /// </summary>
    public enum BaseQueueTypeEnum
    {
        Queue = 1,
        Topic = 8
    }
}
