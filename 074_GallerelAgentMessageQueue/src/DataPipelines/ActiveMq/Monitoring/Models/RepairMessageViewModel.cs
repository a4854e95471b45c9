/*
 * Builds a queue message from a repair request by copying its body, correlation id, persistence
 * flag and session id. Each context entry becomes a key/value property, and the properties are
 * sorted by key when there is more than one.
 */
using Gallerel.Agent.MessageQueue.Models;
using System.Linq;


namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;

public class RepairMessageViewModel : QueueMessage
{
    public RepairMessageViewModel(RepairMessageRequest message)
    {
        this.Body = message.Message;
        this.CorrelationId = message.CorrelationId;
        this.ForcePersistence = message.ForcePersistence;
        this.SessionId = message.SessionId;

        foreach (var item in message.Context)
        {
            Properties.Add(new QueueMessageProperty { Key = item.Name, Value = item.Value });
        }

        if (Properties.Count > 1)
        {
            Properties = [.. Properties.OrderBy(p => p.Key)];
        }
    }
}
