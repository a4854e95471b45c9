/*
 * Rates a queue's depth and a message's age against a quota limit, returning a status and a
 * formatted log line. EvaluateMessages applies EvaluateMessageCount first and then lets the
 * message age raise the status. The current time comes from the injected TimeProvider, or from the
 * system clock when none is given.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Extensions;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;

public class ActiveMqQueueEvaluationHelper(
    ILogger<ActiveMqQueueEvaluationHelper> _logger,
    TimeProvider? timeProvider = null)
{
    private readonly TimeProvider _timeProvider = timeProvider ?? TimeProvider.System;

    public (ResourceStatusCodeDto status, string logText) EvaluateMessages(ActiveMqQuotaTimeLimit limit,
        DateTime? timestamp, long? messageCount,
        string timeText,
        string deepText, ActiveMqEvaluationType evaluationType = ActiveMqEvaluationType.Fixed)
    {
        var logText = string.Empty;
        var status = ResourceStatusCodeDto.Normal;
        // A missing limit yields Unknown before any check runs.
        if (limit == null)
        {
            logText = $"Invalid Monitoring configuration";
            status = ResourceStatusCodeDto.Unknown;

            return (status, logText)!;
        }

        //Check if we have to evaluate message count
        if (messageCount is not null)
        {
            (status, logText) = EvaluateMessageCount(limit, messageCount.Value, out logText, deepText, evaluationType);
        }

        //Check if we have to evaluate time stamp
        if (timestamp != null && timestamp.Value != DateTime.MinValue)
        {
            // DateTime.MinValue counts as no timestamp. The value is compared as-is against UTC
            // now, so it is expected in UTC.
            var timeProviderNow = _timeProvider.GetUtcNow().UtcDateTime;
            // An age older than ErrorTimeSpan sets Error and replaces any count text. An age
            // Warning applies only if the count did not give Error, and it replaces the text of a
            // count Warning. For example, with a 10-minute warning, a 1-hour error and a Normal
            // depth, a 30-minute-old message gives Warning.
            if (timestamp < timeProviderNow.Subtract(limit.ErrorTimeSpan))
            {
                logText = string.Format(timeText, "Error", limit.ErrorTimeSpan.ToReadableString());
                status = ResourceStatusCodeDto.Error;
            }
            else if (status < ResourceStatusCodeDto.Error)
            {
                if (timestamp < timeProviderNow.Subtract(limit.WarningTimeSpan))
                {
                    logText = string.Format(timeText, "Warning", limit.WarningTimeSpan.ToReadableString());
                    status = ResourceStatusCodeDto.Warning;
                }
            }
        }

        return (status, logText)!;
    }

    public (ResourceStatusCodeDto status, string logText) EvaluateMessageCount(
        ActiveMqQuotaTimeLimit limit,
        long messageCount, out string logText,
        string deepText,
        ActiveMqEvaluationType evaluationType)
    {
        // Only Fixed evaluation checks the count; any other type returns Normal with empty text.
        // Limits are exclusive: with WarningLimit 50 and ErrorLimit 100, a depth of 100 is Warning
        // and 101 is Error.
        if (evaluationType == ActiveMqEvaluationType.Fixed)
        {
            if (messageCount > limit.ErrorLimit)
            {
                // deepText receives the level as {0} and the exceeded limit as {1}.
                logText = string.Format(deepText, "Error", limit.ErrorLimit);

                return (ResourceStatusCodeDto.Error, logText);
            }

            if (messageCount > limit.WarningLimit)
            {
                logText = string.Format(deepText, "Warning", limit.WarningLimit);

                return (ResourceStatusCodeDto.Warning, logText);
            }
        }

        logText = string.Empty;

        return (ResourceStatusCodeDto.Normal, logText);
    }
}
