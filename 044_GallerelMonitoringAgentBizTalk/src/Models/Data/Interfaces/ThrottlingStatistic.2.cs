using System.Diagnostics;

using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using Gallerel.Libraries.Common.Generic;

using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces
{
    /// <summary>
    /// Represents Host Throttling Statistics
    /// </summary>
    public class ThrottlingStatistic : IStatistic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThrottlingStatistic"/> class.
        /// </summary>
        public ThrottlingStatistic()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThrottlingStatistic" /> class.
        /// </summary>
        /// <param name="performanceCounters">The performance counters.</param>
        public ThrottlingStatistic(List<PerformanceCounter> performanceCounters)
        {
            // Counts how many of the four wanted counters have been matched, so the loop can stop
            // early once all are found.
            int count = 0;

            // The list is read in order; a null list throws here, and an empty list leaves all
            // four values at zero rather than NaN.
            foreach (PerformanceCounter p in performanceCounters)
            {
                // Matching is exact apart from case, so "Message delivery throttling state" never
                // matches its "duration" counterpart; each name is tested in full.
                if (Strings.Compare(p.CounterName, "Message delivery throttling state", ignoreCase: true))
                {
                    this.MessageDeliveryThrottlingState = TryGetValue(p);
                    count++;
                }
                else
                if (Strings.Compare(p.CounterName, "Message delivery throttling state duration", ignoreCase: true))
                {
                    this.MessageDeliveryThrottlingStateDuration = TryGetValue(p);
                    count++;
                }
                else
                if (Strings.Compare(p.CounterName, "Message publishing throttling state", ignoreCase: true))
                {
                    this.MessagePublishingThrottlingState = TryGetValue(p);
                    count++;
                }
                else
                if (Strings.Compare(p.CounterName, "Message publishing throttling state duration", ignoreCase: true))
                {
                    this.MessagePublishingThrottlingStateDuration = TryGetValue(p);
                    count++;
                }

                // Stops after four matches. A counter name appearing twice raises the count too,
                // so one duplicate can end the loop before a later, different counter is read.
                if (count == 4)
                    break;
            }

        }

        /// <summary>
        /// Tries the get value.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        private static double TryGetValue(PerformanceCounter p)
        {
            double result;
            // A null entry in the list gives NaN instead of throwing, keeping one bad counter from
            // failing the whole statistic.
            if (p != null)
            {
                try
                {
                    // RawValue is a long, widened to double; reading it can throw, for example
                    // when the counter or its category is unavailable.
                    result = p.RawValue;
                }
                catch
                {
                    // Any failure while reading is reported as NaN so callers can tell an
                    // unreadable counter from a real zero.
                    result = Double.NaN;
                }
            }
            else
                return Double.NaN;

            return result;
        }

        /// <summary>
        /// Gets or sets Created Date Time
        /// </summary>
        /// <value>
        /// Date Time.
        /// </value>
        public DateTime LogDateTime { get; set; }

        /// <summary>
        /// Gets or sets the message delivery throttling state.
        /// Description:	Throttling state of the adapter with which this host instance is associated in terms of message delivery.
        /// </summary>
        /// <value>
        /// The message delivery throttling state.
        /// </value>
        public double MessageDeliveryThrottlingState { get; set; }

        /// <summary>
        /// Gets or sets the message delivery throttling state duration.
        /// Description: Duration of throttling of message delivery in terms of the value of the Message delivery throttling state counter.
        /// </summary>
        /// <value>
        /// The message delivery throttling state duration.
        /// </value>
        public double MessageDeliveryThrottlingStateDuration { get; set; }

        /// <summary>
        /// Gets or sets the message publishing throttling state.
        /// </summary>
        /// <value>
        /// The message publishing throttling state.
        /// </value>
        public double MessagePublishingThrottlingState { get; set; }

        /// <summary>
        /// Gets or sets the message publishing throttling state duration.
        /// </summary>
        /// <value>
        /// The message publishing throttling state duration.
        /// </value>
        public double MessagePublishingThrottlingStateDuration { get; set; }

    }
}
