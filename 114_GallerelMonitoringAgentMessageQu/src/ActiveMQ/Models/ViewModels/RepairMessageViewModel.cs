using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;

namespace Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.ViewModels
{
    /// <summary>
    /// A browsed ActiveMQ message with its body as text, for the repair form.
    /// </summary>
    public class RepairMessageViewModel : QueueMessage
    {
        public RepairMessageViewModel(QueueMessage message)
        {
            this.MessageId = message.MessageId;
            this.CorrelationId = message.CorrelationId;
            this.Priority = message.Priority;
            this.Persistent = message.Persistent;
            this.ReplyTo = message.ReplyTo;
            this.Type = message.Type;
            this.Timestamp = message.Timestamp;
            this.Body = message.Body;
            this.Properties = message.Properties;
        }
    }
}
