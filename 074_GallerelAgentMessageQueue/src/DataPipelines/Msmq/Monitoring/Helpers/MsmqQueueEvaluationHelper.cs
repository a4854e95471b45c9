using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Extensions;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Helpers;

/// <summary>
/// Rates an MSMQ queue (or journal) report against its thresholds: Fixed compares the depth with
/// the limits, Percent the bytes held with the quota share of the size limit, ComesFirst both;
/// every type but None also rates the age of the oldest message. The worst result wins.
/// </summary>
public class MsmqQueueEvaluationHelper(TimeProvider? timeProvider = null)
{
    private readonly TimeProvider _timeProvider = timeProvider ?? TimeProvider.System;

    /// <summary>
    /// Text of the size checks; the processors append it to the evaluation text.
    /// </summary>
    private const string QueueSizeExceedsMachine = " Max allowed queue size exceeds machine's global max size setting. Check for possible misconfiguration.";
    private const string JournalSizeExceedsQueue = " Max allowed journal queue size exceeds queue max size setting. Check for possible misconfiguration.";
    private const string JournalSizeExceedsMachine = " Max allowed journal queue size exceeds machine's global max size setting. Check for possible misconfiguration.";

    /// <param name="evaluationType">Replaces the report's own evaluation type when given.</param>
    /// <param name="maxSizeKb">The size limit the quota applies to; the report's MaxQueueSizeKb when null.</param>
    public (ResourceStatusCodeDto Status, string LogText) EvaluateMessages(
        MsmqQueueMonitoringUnionType data, string timeText, string deepText, string percentText,
        MsmqEvaluationType? evaluationType, long? maxSizeKb)
    {
        var type = evaluationType ?? data.EvaluationType;
        var status = ResourceStatusCodeDto.OK;
        var logText = string.Empty;
        if (type == MsmqEvaluationType.None)
        {
            return (status, logText);
        }

        // Limits are exclusive: with WarningLimit 50, a depth of 50 is OK and 51 is Warning.
        if (type is MsmqEvaluationType.Fixed or MsmqEvaluationType.ComesFirst && data.Depth is int depth)
        {
            if (depth > data.ErrorLimit)
                Raise(ref status, ref logText, ResourceStatusCodeDto.Error, string.Format(deepText, "Error", data.ErrorLimit));
            else if (depth > data.WarningLimit)
                Raise(ref status, ref logText, ResourceStatusCodeDto.Warning, string.Format(deepText, "Warning", data.WarningLimit));
        }

        var limitKb = maxSizeKb ?? data.MaxQueueSizeKb;
        if (type is MsmqEvaluationType.Percent or MsmqEvaluationType.ComesFirst
            && data.BytesInQueue is long bytes && limitKb is long kb && kb > 0 && kb < long.MaxValue)
        {
            var usedKb = bytes / 1024d;
            if (usedKb > data.ErrorQuota / 100d * kb)
                Raise(ref status, ref logText, ResourceStatusCodeDto.Error, string.Format(percentText, "error"));
            else if (usedKb > data.WarningQuota / 100d * kb)
                Raise(ref status, ref logText, ResourceStatusCodeDto.Warning, string.Format(percentText, "warning"));
        }

        if (data.OldestMessageTimestampUtc is DateTimeOffset oldest)
        {
            var age = _timeProvider.GetUtcNow() - oldest;
            if (age >= data.ErrorTimeSpan)
                Raise(ref status, ref logText, ResourceStatusCodeDto.Error, string.Format(timeText, "Error", data.ErrorTimeSpan.ToReadableString()));
            else if (age >= data.WarningTimeSpan)
                Raise(ref status, ref logText, ResourceStatusCodeDto.Warning, string.Format(timeText, "Warning", data.WarningTimeSpan.ToReadableString()));
        }

        return (status, logText);
    }

    /// <summary>
    /// Warns when the queue may grow beyond what the machine allows for all messages.
    /// </summary>
    public (ResourceStatusCodeDto Status, string LogText) AppendQueueSizeMisconfigurationWarning(
        MsmqQueueMonitoringUnionType data, ResourceStatusCodeDto status, string logText)
    {
        if (data.MaxQueueSizeKb is long max && max < long.MaxValue && data.MachineQuota is long machine && machine > 0 && max > machine)
            Raise(ref status, ref logText, ResourceStatusCodeDto.Warning, QueueSizeExceedsMachine);
        return (status, logText);
    }

    /// <summary>
    /// Warns when the journal may grow beyond its queue's limit or the machine's journal limit.
    /// </summary>
    public (ResourceStatusCodeDto Status, string LogText) AppendJournalSizeMisconfigurationWarning(
        MsmqQueueMonitoringUnionType data, ResourceStatusCodeDto status, string logText)
    {
        if (data.MaxJournalSizeKb is not long max || max >= long.MaxValue)
            return (status, logText);
        if (data.MaxQueueSizeKb is long queueMax && max > queueMax)
            Raise(ref status, ref logText, ResourceStatusCodeDto.Warning, JournalSizeExceedsQueue);
        if (data.MachineJournalQuota is long machine && machine > 0 && max > machine)
            Raise(ref status, ref logText, ResourceStatusCodeDto.Warning, JournalSizeExceedsMachine);
        return (status, logText);
    }

    private static void Raise(ref ResourceStatusCodeDto status, ref string logText, ResourceStatusCodeDto level, string text)
    {
        if (level > status)
            status = level;
        logText = string.IsNullOrEmpty(logText) ? text.TrimStart() : logText + " " + text.TrimStart();
    }
}
