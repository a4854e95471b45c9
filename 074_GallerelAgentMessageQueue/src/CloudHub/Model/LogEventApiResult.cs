/*
 * Holds the same fields as LogEvent, as read from the API, and converts itself into a LogEvent.
 */
namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    public class LogEventApiResult
    {
        public string recordId { get; set; }
        public string deploymentId { get; set; }
        public string instanceId { get; set; }
        public int line { get; set; }
        public Event @event { get; set; }

        /// <summary>
        /// Copies each field across. The Event object is assigned by reference and is not cloned,
        /// so changes made through either object show in both.
        /// </summary>
        internal LogEvent ConvertToLogEvent()
        {
            return new LogEvent()
            {
                recordId = recordId,
                deploymentId = deploymentId,
                instanceId = instanceId,
                line = line,
                @event = @event,
            };
        }
    }
}
