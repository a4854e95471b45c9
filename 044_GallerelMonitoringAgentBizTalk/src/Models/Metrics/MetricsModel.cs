/*
 * Holds the health histories in the shape they are saved as JSON: a list of named throttling
 * histories, plus one spool history and one tracking-data history. Each history derives from
 * StatisticsInFile, which copies the last-updated time and the past-hour, past-day and past-week
 * windows out of a ValueMetrics. While copying, it keeps only the entries of the history's own
 * statistic type. Every history class also has a public parameterless constructor, so a JSON
 * reader can build it and then fill it from the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Metrics
{
    /// <summary>
    /// The health histories as written to Metrics.json: throttling per host instance, spool and tracking data.
    /// </summary>
    public class MetricsModel
    {
        /// <summary>
        /// Starts as an empty list, so a model that has no throttling entries yet serialises an
        /// empty array, not null.
        /// </summary>
        public List<MetricsInFile> Metrics { get; set; } = new List<MetricsInFile>();

        public SpoolMetricsInFile Spool { get; set; }

        public TrackingDataMetricsInFile TrackingData { get; set; }
    }

    public class MetricsInFile
    {
        /// <summary>
        /// The host instance whose throttling history this entry holds.
        /// </summary>
        public string Name { get; set; }

        public ThrottlingMetricsInFile Throttling { get; set; }
    }

    /// <summary>
    /// The three rolling histories of ValueMetrics, typed so they read back from JSON.
    /// </summary>
    public abstract class StatisticsInFile<T> where T : IStatistic
    {
        /// <summary>
        /// Used through the derived parameterless constructors; the three window lists then keep
        /// their empty initialisers.
        /// </summary>
        protected StatisticsInFile()
        {
        }

        /// <summary>
        /// Fills the history from live metrics. Passing a null ValueMetrics throws at the first
        /// member read.
        /// </summary>
        protected StatisticsInFile(ValueMetrics metrics)
        {
            LastUpdated = metrics.LastUpdated;
            // OfType<T> drops null entries and entries of any other statistic type. A past-hour
            // window holding a mix of spool and throttling items therefore keeps only the spool
            // items in a SpoolMetricsInFile.
            PastHour = metrics.PastHour.OfType<T>().ToList();
            PastDay = metrics.PastDay.OfType<T>().ToList();
            PastWeek = metrics.PastWeek.OfType<T>().ToList();
        }

        public DateTime LastUpdated { get; set; }

        public List<T> PastHour { get; set; } = new List<T>();

        public List<T> PastDay { get; set; } = new List<T>();

        public List<T> PastWeek { get; set; } = new List<T>();
    }

    public class ThrottlingMetricsInFile : StatisticsInFile<ThrottlingStatistic>
    {
        public ThrottlingMetricsInFile() { }

        public ThrottlingMetricsInFile(ValueMetrics metrics) : base(metrics) { }
    }

    public class SpoolMetricsInFile : StatisticsInFile<SpoolStatistic>
    {
        public SpoolMetricsInFile() { }

        public SpoolMetricsInFile(ValueMetrics metrics) : base(metrics) { }
    }

    public class TrackingDataMetricsInFile : StatisticsInFile<TrackingDataStatistic>
    {
        public TrackingDataMetricsInFile() { }

        public TrackingDataMetricsInFile(ValueMetrics metrics) : base(metrics) { }
    }
}
