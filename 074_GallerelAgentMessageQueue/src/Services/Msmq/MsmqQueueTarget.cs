namespace Gallerel.Agent.MessageQueue.Services.Msmq;

using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;

/// <summary>
/// Immutable result from resolving an MSMQ resource name into queue → category → bin → queue type.
/// </summary>
/// <param name="BaseQueueName">Owning queue name without system suffix (e.g. DeadLetterQueue).</param>
/// <param name="EffectiveQueueName">Resolved suffixed name when specialized bin; else base queue name.</param>
/// <param name="EffectiveCategoryName">Resolved MSMQ ParentCategory when specialized bin; else null.</param>
/// <param name="EffectiveTab">UI pivot (for example dead-letter vs transactional dead-letter).</param>
/// <param name="QueueType">Regular, DeadLetter, or Journal.</param>
public sealed record MsmqQueueTarget(
    string BaseQueueName,
    string EffectiveQueueName,
    string EffectiveCategoryName,
    string EffectiveTab,
    MsmqType QueueType);
