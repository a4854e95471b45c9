/*
 * Contract for asynchronously reading the queue list of one configured ActiveMQ broker.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Services
{
    /// <summary>
    /// ActiveMQ connection service.
    /// </summary>
    public interface IActiveMqConnectionService
    {
        /// <summary>
        /// Returns details for each queue on the given broker; the token cancels the lookup.
        /// </summary>
        Task<List<ActiveMQQueueDetails>> GetQueuesAsync(ActiveMqBroker broker, CancellationToken ct);
    }
}
