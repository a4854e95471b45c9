/*
 * A topic's name, description and properties; Properties starts as a TopicProperties that allows
 * puts and counts zero subscriptions.
 */
namespace Gallerel.Libraries.IBM.MQ.Models
{
    public class Topic
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public TopicProperties Properties { get; set; } = new TopicProperties();
    }

    public class TopicProperties
    {
        public bool AllowPutMessages { get; set; } = true;

        public int SubscriptionCount { get; set; }
    }
}
