/*
 * Declares queue name and path building, per-host queue listing, opening a queue as an
 * IMsmqClient, and a check of the MSMQ service on a host.
 */
namespace Gallerel.Agent.MessageQueue.Services.Msmq;

using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;

using System.Collections.Generic;

/// <summary>
/// Provides MSMQ data service operations for queue path construction and management.
/// </summary>
public interface IMsmqDataService
{
    string GetCategoryNameForQueueType(MsmqType queueType);
    string BuildJournalResourceName(string queueName, MsmqType queueType);
    /// <summary>
    /// Resolves a resource name and category into an MsmqQueueTarget; tab is optional and defaults
    /// to null.
    /// </summary>
    MsmqQueueTarget ResolveQueueTarget(string resourceName, string categoryName, string tab = null);
    /// <summary>
    /// One overload takes a connection string and a category name, the other a hostname and an
    /// MsmqType.
    /// </summary>
    string BuildQueuePath(string connectionString, string queueName, string categoryName);
    string BuildQueuePath(string hostname, string queueName, MsmqType type);
    string BuildJournalPath(string hostname, string queueName, MsmqType type);
    IMsmqClient OpenQueue(string path);
    List<MsmqQueueInfo> GetPrivateQueues(string hostname);
    List<MsmqQueueInfo> GetPublicQueues(string hostname);
    bool VerifyMsmqService(string hostname);
}
