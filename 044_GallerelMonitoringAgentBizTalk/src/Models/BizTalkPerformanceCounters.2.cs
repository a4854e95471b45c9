/*
 * Holds rolling statistics for BizTalk performance counters in four areas: throttling keyed by
 * string, suspended instances keyed by Guid, the spool, and tracking data. Each area pairs
 * FixedSizedQueue histories of IStatistic samples with ValueMetrics. The constructor creates every
 * collection and metrics object, so none of them starts null.
 */
using Gallerel.Libraries.Models.Generic.Queues;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;
using System.Collections.Generic;
using Data.Interfaces;
using Metrics;

public class BizTalkPerformanceCounters
{
    public BizTalkPerformanceCounters()
    {
        ThrottlingLastHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>();
        SuspendedInstancesLastHistory = new Dictionary<Guid, FixedSizedQueue<IStatistic>>();
        // The spool and tracking histories are created with a size of 300. The dictionaries start
        // empty, so no per-key queue exists until one is added.
        SpoolHistory = new FixedSizedQueue<IStatistic>(300);
        TrackingDataHistory = new FixedSizedQueue<IStatistic>(300);

        // Each metrics dictionary uses the same key type as its matching history dictionary:
        // string for throttling and Guid for suspended instances.
        ThrottlingMetrics = new Dictionary<string, ValueMetrics>();
        SuspendedInstancesMetrics = new Dictionary<Guid, ValueMetrics>();
        SpoolMetrics = new ValueMetrics();
        TrackingDataMetrics = new ValueMetrics();
    }

    /// <summary>
    /// A plain flag with no locking of its own; nothing in this class reads or sets it.
    /// </summary>
    public bool IsUpdating { get; set; }

    /// <summary>
    ///     Instance Id
    /// </summary>
    public Dictionary<Guid, FixedSizedQueue<IStatistic>> SuspendedInstancesLastHistory { get; internal set; }


    /// <summary>
    ///     Instance Id
    /// </summary>
    public Dictionary<Guid, ValueMetrics> SuspendedInstancesMetrics { get; set; }

    /// <summary>
    ///     Message Box DB throttlingLastHistory
    /// </summary>
    public Dictionary<string, FixedSizedQueue<IStatistic>> ThrottlingLastHistory { get; set; }

    /// <summary>
    ///     Message Box DB throttlingLastHistory
    /// </summary>
    public Dictionary<string, ValueMetrics> ThrottlingMetrics { get; set; }

    /// <summary>
    ///     MessageBox.dta_IO history
    /// </summary>
    public FixedSizedQueue<IStatistic> SpoolHistory { get; set; }

    public ValueMetrics SpoolMetrics { get; set; }

    /// <summary>
    ///     TrackingData.dta_IO history
    /// </summary>
    public FixedSizedQueue<IStatistic> TrackingDataHistory { get; set; }

    public ValueMetrics TrackingDataMetrics { get; set; }
}
