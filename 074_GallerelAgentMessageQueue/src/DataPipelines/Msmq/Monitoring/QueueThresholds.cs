/*
 * Holds paired warning and error limits for depth, quota and message age, with the evaluation type
 * and journal setting.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring;

using System;

using Gallerel.Agent.MessageQueue.Settings;

/// <summary>
/// A positional record, so two instances are equal when all eight values match.
/// </summary>
internal sealed record QueueThresholds(
	MsmqEvaluationType EvaluationType,
	int WarningLimit,
	int ErrorLimit,
	int WarningQuota,
	int ErrorQuota,
	TimeSpan WarningTimeSpan,
	TimeSpan ErrorTimeSpan,
	MsmqJournalThreshold JournalThreshold
);
