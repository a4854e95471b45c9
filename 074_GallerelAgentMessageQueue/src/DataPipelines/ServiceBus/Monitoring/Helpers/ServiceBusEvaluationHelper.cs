/*
 * Grades a Service Bus queue or subscription against depth and age thresholds and returns a status
 * code with a text that explains it. Depth is checked first, then the age of the oldest message
 * may raise or replace that result, so only one forensic text is kept. The topic evaluation always
 * returns the zero status with empty text.
 */
using System;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Extensions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public class ServiceBusEvaluationHelper(ILogger<ServiceBusEvaluationHelper> logger) {
    private readonly ILogger<ServiceBusEvaluationHelper> _logger = logger;


    /// <summary>
    ///     Evaluation for Queues or Subscription (child of Topic)
    /// </summary>
    /// <param name="errorLimit"></param>
    /// <param name="warningLimit"></param>
    /// <param name="errorTimeSpan"></param>
    /// <param name="warningTimeSpan"></param>
    /// <param name="oldestMessageTimestampUtc"></param>
    /// <param name="activeMessageCount"></param>
    /// <param name="timeText"></param>
    /// <param name="depthText"></param>
    /// <returns></returns>
    public (ResourceStatusCodeDto StatusCode, string ForensicsInfo) EvaluateQueueOrSubscription(
        int? errorLimit,
        int? warningLimit,
        TimeSpan? errorTimeSpan,
        TimeSpan? warningTimeSpan,
        DateTime? oldestMessageTimestampUtc,
        long? activeMessageCount,
        string timeText,
        string depthText) {
        var forensicsInfo = string.Empty;
        ResourceStatusCodeDto statusCode = 0; // Good

        // Validate null values before using .Value
        if (!errorLimit.HasValue || !warningLimit.HasValue || !errorTimeSpan.HasValue || !warningTimeSpan.HasValue) {
            forensicsInfo = $"Invalid monitoring configuration - missing threshold limits";
            statusCode = ResourceStatusCodeDto.UNAVAILABLE;
            return (statusCode, forensicsInfo);
        }

        // Comparisons are strict: with errorLimit 100 and warningLimit 50, a count of 75 or 100
        // gives Warning, and 50 stays at the zero status. A null count skips the depth checks.
        if (activeMessageCount.HasValue) {
            if (activeMessageCount.Value > errorLimit.Value) {
                // depthText and timeText are format strings that receive the level name as {0} and
                // the breached limit as {1}.
                forensicsInfo = string.Format(depthText, "Error", errorLimit.Value);
                statusCode = ResourceStatusCodeDto.Error;
            } else if (activeMessageCount.Value > warningLimit.Value) {
                forensicsInfo = string.Format(depthText, "Warning", warningLimit.Value);
                statusCode = ResourceStatusCodeDto.Warning;
            }
        }

        // DateTime.MinValue is treated like a missing timestamp, so no age check runs.
        if (oldestMessageTimestampUtc.HasValue && oldestMessageTimestampUtc.Value != DateTime.MinValue) {
            var utcNow = DateTime.UtcNow;
            var age = utcNow - oldestMessageTimestampUtc.Value;

            // An age Error overwrites any depth result and its text. An age Warning is taken only
            // when depth has not already set Error, so it can replace a depth Warning's text but
            // never lowers an Error.
            if (age > errorTimeSpan.Value) {
                forensicsInfo = string.Format(timeText, "Error", errorTimeSpan.Value.ToReadableString(0, TimeSpanExtensions.DisplayFormat.Full));
                statusCode = ResourceStatusCodeDto.Error;
            } else if (statusCode < ResourceStatusCodeDto.Error && age > warningTimeSpan.Value) {
                forensicsInfo = string.Format(timeText, "Warning", warningTimeSpan.Value.ToReadableString(0, TimeSpanExtensions.DisplayFormat.Full));
                statusCode = ResourceStatusCodeDto.Warning;
            }
        }


        return (statusCode, forensicsInfo);
    }
    
    /// <summary>
    ///     Evaluation for Topics.
    /// </summary>
    /// <param name="subscriptionCount"></param>
    /// <returns></returns>
    public (ResourceStatusCodeDto StatusCode, string ForensicsInfo) EvaluateTopic(
        long? subscriptionCount) {
        var forensicsInfo = string.Empty;
        ResourceStatusCodeDto statusCode = 0; // Good

        return (statusCode, forensicsInfo);
    }
}
