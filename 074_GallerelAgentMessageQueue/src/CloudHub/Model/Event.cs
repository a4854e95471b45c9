/*
 * One log entry: logger and thread names, a numeric timestamp, message text and a priority.
 */
namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    public class Event
    {
        public string loggerName { get; set; }
        public string threadName { get; set; }
        public long timestamp { get; set; }
        public string message { get; set; }
        public string priority { get; set; }
    }
}
