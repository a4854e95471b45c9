using System.Collections.Generic;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Services.Msmq;

namespace Gallerel.Agent.MessageQueue.Abstractions.Msmq
{
    public interface IMsmqDataService
    {
        /// <summary>
        /// Gets the correct MSMQ category name (prefix) for a given queue type.
        /// </summary>
        /// <param name="queueType">The queue type (Private, Public, or System).</param>
        /// <returns>The category name without a GUID: <c>MessageQueue.Private$</c>, <c>MessageQueue.Public$</c>, or <c>MessageQueue.System$</c>.</returns>
        string GetCategoryNameForQueueType(MsmqType queueType);

        /// <summary>
        /// Builds the journal queue resource name (used for folder naming) from queue type.
        /// This is NOT the queue path — it's the name used for disk folders and logical identity.
        /// For private: <c>{queueName}_journal</c>, for public/system: <c>{queueName}_journal$</c>.
        /// Important: Never include GUIDs in resource names.
        /// </summary>
        /// <param name="queueName">The queue name.</param>
        /// <param name="queueType">The queue type.</param>
        /// <returns>The journal queue resource name without any GUID.</returns>
        string BuildJournalResourceName(string queueName, MsmqType queueType);
        /// <summary>
        /// Maps a resource name and category to a concrete queue target; the optional tab picks the
        /// view context.
        /// </summary>
        MsmqQueueTarget ResolveQueueTarget(
            string resourceName,
            string categoryName,
            string tab = null);
        /// <summary>
        /// Builds the path from a connection string; the overload below builds it from hostname and
        /// queue type.
        /// </summary>
        string BuildQueuePath(string connectionString, string queueName, string categoryName);
        /// <summary>
        /// Direct variant of the path builder, for a direct format name rather than a standard
        /// path.
        /// </summary>
        string BuildDirectQueuePath(string connectionString, string queueName, string categoryName);
        string BuildQueuePath(string hostname, string queueName, MsmqType type);
        /// <summary>
        /// Returns the journal queue path used to open the queue, unlike the folder-style resource
        /// name above.
        /// </summary>
        string BuildJournalPath(string hostname, string queueName, MsmqType type);
        /// <summary>
        /// Returns a disposable client; callers must dispose it after use.
        /// </summary>
        IMsmqClient OpenQueue(string path);
        /// <summary>
        /// Lists private queues on the host; public queues come from the separate call below.
        /// </summary>
        List<MsmqQueueInfo> GetPrivateQueues(string hostname);
        List<MsmqQueueInfo> GetPublicQueues(string hostname);

        /// <summary>
        /// Verifies that the MSMQ service is available and operational on the specified hostname.
        /// Attempts to enumerate any queue to confirm MSMQ accessibility.
        /// </summary>
        /// <param name="hostname">The target MSMQ hostname/machine name.</param>
        /// <returns>True if MSMQ is accessible and operational; otherwise false (service unavailable, no permissions, etc).</returns>
        bool VerifyMsmqService(string hostname);
    }
}
