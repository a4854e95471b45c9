/*
 * Builds the throttling health-check resource and the chart series for BizTalk throttling history.
 * GetThrottlingResource pools the samples of every key, keeps those inside a recent time window,
 * and counts the samples in delivery or publishing throttling. It raises a Warning when either
 * count reaches a threshold taken from the health-check settings, and that one value serves as
 * both the window length in minutes and the sample count. The static converters turn a key's
 * history into line data sets and replace negative or missing states, so each sample yields one
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers;

internal class ThrottlingHelper: BaseHelper
{
    private readonly bool _isThrottling;
    /// <summary>
    /// Defaults to 15 when the health-check configuration or its ThrottlingLimit section is absent;
    /// otherwise the constructor overrides it.
    /// </summary>
    private readonly int _throttlingLimitWarningThreshold = 15;

    /// <summary>
    /// The cast to ExtendedServiceSettings throws InvalidCastException for any other settings
    /// implementation. isThrottling selects the strict threshold; when it is false, the count must
    /// reach five times the threshold.
    /// </summary>
    internal ThrottlingHelper(ref IServiceSettings settings, bool isThrottling) : 
        base(ref settings, "ThrottlingHelper")
    {
        _settings = (ExtendedServiceSettings)settings;
        _isThrottling = isThrottling;

        if(_settings.HealthCheckConfiguration != null && _settings.HealthCheckConfiguration.ThrottlingLimit != null)
        {
            _throttlingLimitWarningThreshold = _settings.HealthCheckConfiguration.ThrottlingLimit.WarningThreshold;
        }
    }

    /// <summary>
    /// Always returns a list that holds exactly one throttling resource.
    /// </summary>
    public List<Resource> UpdateThrottlingResource(Dictionary<string, FixedSizedQueue<IStatistic>> throttlingLastHistory)
    {
        LogDebug("UpdateThrottlingResource");
        var resources = new List<Resource>();
        resources.Add(GetThrottlingResource(throttlingLastHistory));

        return resources;
    }

    internal static LineDoubleDataSet ConvertMessageDeliveryThrottlingStateToLineIntDataSet(List<IStatistic> history, string key)
    {
        var result = new LineDoubleDataSet();
        result.label = "Message delivery throttling state";
        // Negative delivery states become NaN here, unlike the publishing converter, which maps
        // them to 0. Every entry must be a ThrottlingStatistic, or Cast throws
        // InvalidCastException when ToList enumerates it.
        result.data = history.Cast<ThrottlingStatistic>().Select(ts =>
                                         ts.MessageDeliveryThrottlingState >= 0 ? ts.MessageDeliveryThrottlingState : Double.NaN).ToList();
        return result;
    }

    internal static LineDoubleDataSet ConvertMessagePublishingThrottlingStateToLineIntDataSet(List<IStatistic> history, string key)
    {
        var result = new LineDoubleDataSet();
        result.label = "Message publishing throttling state";
        // Negative publishing states become 0, and a NaN state also becomes 0 because NaN >= 0 is
        // false.
        result.data = history.Select(ts => ((ThrottlingStatistic)ts).MessagePublishingThrottlingState >= 0 ? ((ThrottlingStatistic)ts).MessagePublishingThrottlingState : 0).ToList();

        return result;
    }

    internal static List<LineDoubleDataSet> ConvertThrottlingsToLineIntDataSet(string key, List<IStatistic> history)
    {
        var result = new List<LineDoubleDataSet>();

        // A null or empty history returns an empty list rather than two empty series.
        if (history != null && history.Count > 0)
        {
            // Use deterministic colors based on key
            var colorOptions = new[]
            {
                new[] { GallerelColor.Red, GallerelColor.Gray },
                new[] { GallerelColor.Purple, GallerelColor.Yellow }
            };

            // Taking the remainder before Math.Abs keeps the argument in the range -1 to 1, which
            // avoids the overflow Math.Abs throws for int.MinValue. For example, a hash of -7
            // gives -7 % 2 = -1, so the index is 1, delivery is purple and publishing is yellow.
            var hash = Math.Abs(key.GetHashCode() % colorOptions.Length);
            var deliveryColor = colorOptions[hash][0];
            var publishingColor = colorOptions[hash][1];

            var messageDelivery = new LineDoubleDataSet
            {
                label = key + " Message delivery",
                data = new List<double>()
            };
            messageDelivery.SetColor(deliveryColor);

            var messagePublishing = new LineDoubleDataSet
            {
                label = key + " Message publishing",
                data = new List<double>()
            };
            messagePublishing.SetColor(publishingColor);

            // Negative and NaN states are plotted as 0, so both series always get one point per
            // sample.
            foreach (ThrottlingStatistic ts in history.Cast<ThrottlingStatistic>())
            {
                if(ts.MessageDeliveryThrottlingState >=0 && !double.IsNaN(ts.MessageDeliveryThrottlingState))
                    messageDelivery.data.Add(ts.MessageDeliveryThrottlingState);
                else
                    messageDelivery.data.Add(0);

                if (ts.MessagePublishingThrottlingState >=0 && !double.IsNaN(ts.MessagePublishingThrottlingState))
                    messagePublishing.data.Add(ts.MessagePublishingThrottlingState);
                else
                    messagePublishing.data.Add(0);
            }

            result.Add(messageDelivery);
            result.Add(messagePublishing);
        }

        return result;
    }

    private Resource GetThrottlingResource(Dictionary<string, FixedSizedQueue<IStatistic>> throttlingLastHistory)
    {
        ResourceStatusCode statusCode = ResourceStatusCode.OK;
        string logText = string.Empty;
        // A null history dictionary skips all counting and yields an OK status with an empty log
        // text.
        if (throttlingLastHistory != null)
        {
            // The warning threshold doubles as the window length: with 15, the window is the last
            // 15 minutes of UTC time, so LogDateTime has to be in UTC for the comparison to hold.
            var logWatchMinutes = DateTime.UtcNow.AddMinutes(-_throttlingLimitWarningThreshold);
            List<ThrottlingStatistic> allThrottlingStatistics = new List<ThrottlingStatistic>();
            List<ThrottlingStatistic> filteredStatistics = new List<ThrottlingStatistic>();
            // Samples from all keys are pooled, so the counts below run across every key together,
            // not per key.
            foreach (var throttling in throttlingLastHistory)
            {
                List<IStatistic> history = throttling.Value.GetData();
                for(int i = 0; i < history.Count; i++)
                {
                    var statistic = (ThrottlingStatistic)history[i];
                    allThrottlingStatistics.Add(statistic);
                    // Keeps samples at or after the cutoff; if none are that recent, every sample is
                    // counted instead.
                    if (statistic.LogDateTime >= logWatchMinutes)
                        filteredStatistics.Add(statistic);
                }
            }

            if (filteredStatistics.Count > 0)
                allThrottlingStatistics = filteredStatistics;

            var throttlingDeliveryCount = 0;
            var throttlingPublishingCount = 0;
            foreach (var throttling in allThrottlingStatistics)
            {
                // Only states above 0 count; 0, negative and NaN states do not.
                if (throttling.MessageDeliveryThrottlingState > 0)
                {
                    throttlingDeliveryCount++;
                }
                if (throttling.MessagePublishingThrottlingState > 0)
                {
                    throttlingPublishingCount++;
                }
            }

            bool deliveryThrottle;
            bool publishingThrottle;
            // For example, with a threshold of 15 the strict mode warns at 15 throttled samples in
            // either direction, and the tolerant mode warns at 75.
            if (_isThrottling)
            {
                deliveryThrottle = throttlingDeliveryCount >= _throttlingLimitWarningThreshold;
                publishingThrottle = throttlingPublishingCount >= _throttlingLimitWarningThreshold;
            }
            else
            {
                deliveryThrottle = throttlingDeliveryCount >= _throttlingLimitWarningThreshold * 5; //Make DTA Tracking Throttling Warning a little more tolerant
                publishingThrottle = throttlingPublishingCount >= _throttlingLimitWarningThreshold * 5;
            }

            if (deliveryThrottle || publishingThrottle)
            {
                statusCode = ResourceStatusCode.Warning;
                logText = $"Throttling exists";
            }
        }

        return new Resource
        {
            CategoryId = BizTalkCategories.HealthCheck,
            ApplicationId = Int32.MaxValue,
            Description = "Throttling",
            Name = "Throttling",
            StatusCode = statusCode,
            LogText = logText
        };
    }
}
