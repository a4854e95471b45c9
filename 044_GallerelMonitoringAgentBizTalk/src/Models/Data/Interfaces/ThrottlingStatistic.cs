/*
 * Holds one reading of the message delivery and publishing throttling states and their durations,
 * stamped with LogDateTime. The list constructor picks the four counters by name through
 * Strings.Compare, reads each one's RawValue, and stops scanning once four matches have been
 * counted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces
{
    public class ThrottlingStatistic : IStatistic
    {
        public ThrottlingStatistic()
        {
        }

        /// <summary>
        /// A null list, or counters missing from it, leave the matching properties at 0 rather than
        /// NaN, unlike the NaN placeholders that ValueMetrics builds.
        /// </summary>
        public ThrottlingStatistic(List<PerformanceCounter> performanceCounters)
        {
            if (performanceCounters is null)
            {
                return;
            }

            int valuesSet = 0;
            foreach (var performanceCounter in performanceCounters)
            {
                if (Strings.Compare(performanceCounter.CounterName, "Message delivery throttling state", true))
                {
                    MessageDeliveryThrottlingState = TryGetValue(performanceCounter);
                    valuesSet++;
                }
                else if (Strings.Compare(performanceCounter.CounterName, "Message delivery throttling state duration", true))
                {
                    MessageDeliveryThrottlingStateDuration = TryGetValue(performanceCounter);
                    valuesSet++;
                }
                else if (Strings.Compare(performanceCounter.CounterName, "Message publishing throttling state", true))
                {
                    MessagePublishingThrottlingState = TryGetValue(performanceCounter);
                    valuesSet++;
                }
                else if (Strings.Compare(performanceCounter.CounterName, "Message publishing throttling state duration", true))
                {
                    MessagePublishingThrottlingStateDuration = TryGetValue(performanceCounter);
                    valuesSet++;
                }

                // Done collecting, break now
                if (valuesSet == 4)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Converts the counter's RawValue, a long, to double. A null counter or any exception
        /// while reading gives NaN, so one failing counter does not stop the others from being
        /// read.
        /// </summary>
        private static double TryGetValue(PerformanceCounter p)
        {
            double v;

            if (p != null)
            {
                try
                {
                    v = p.RawValue;
                }
                catch
                {
                    v = double.NaN;
                }
            }
            else
            {
                return double.NaN;
            }

            return v;
        }

        public DateTime LogDateTime { get; set; }

        /// <summary>
        /// Used as a state code: ValueMetrics keeps the most frequent value per period instead of
        /// averaging it.
        /// </summary>
        public double MessageDeliveryThrottlingState { get; set; }

        public double MessageDeliveryThrottlingStateDuration { get; set; }

        public double MessagePublishingThrottlingState { get; set; }

        public double MessagePublishingThrottlingStateDuration { get; set; }
    }
}
