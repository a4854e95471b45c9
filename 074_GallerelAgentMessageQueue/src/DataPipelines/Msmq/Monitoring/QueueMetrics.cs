namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring;

using System;

/// <summary>
/// Normalized metrics for one queue after converting SMQE values to the public MSMQ evaluation units.
/// <para>Null means the requested evaluation type cannot be calculated without the matching MSMQ property.</para>
/// </summary>
internal sealed record QueueMetrics(
	int? Depth,
	DateTimeOffset? OldestTimestamp,
	long? MaxQueueSizeKb,
	long? MaxJournalSizeKb,
	long? BytesInQueue,
	int? JournalDepth,
	DateTimeOffset? JournalOldestTimestamp,
	long? BytesInJournalQueue
);
