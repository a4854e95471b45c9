/*
 * Disposable Anypoint MQ client that lists queues, reads depths for the named queues and fetches
 * messages. Callers must dispose it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.MessageQueue.CloudHub.Model;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Abstractions
{
    public interface IAnypointMqConnectionService : IDisposable
    {
        Task<List<AnypointMQQueueDetails>> GetAllQueues(CancellationToken cancellationToken = default);
        Task<List<AnypointMQStatsSimple>> GetQueueDepth(List<string> queueNames, CancellationToken cancellationToken = default);
        /// <summary>
        /// messageCount and startIndex choose which slice of the queue's messages is read.
        /// </summary>
        Task<List<AnypointMQMessage>> GetMessagesWithLock(string queueName, int messageCount, int startIndex, CancellationToken cancellationToken = default);
    }
}
