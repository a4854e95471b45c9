/*
 * Holds CPU, disk and memory usage history as plain lists, gathered under one Name and Address by
 * MetricsInFile. Each *MetricsInFile type has three series (PastHour, PastDay, PastWeek) and a
 * LastUpdated time. Its second constructor reads a ValueMetrics, calls GetData once per series and
 * copies the items, cast to the concrete statistic type, into new lists in the same order.
 * MetricsInFile keeps overall CPU and memory as single objects, and per-core CPU, disks, networks
 * and ping times in string-keyed dictionaries.
 */
using System;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Metrics
{
    /// <summary>
    /// CPU usage series plus the time they were last refreshed; both constructors leave every list
    /// non-null, so a reader can take Count without a null check unless a setter later assigns
    /// null.
    /// </summary>
    public class CpuMetricsInFile
    {
        /// <summary>
        /// LastUpdated starts at DateTime.MinValue, the earliest DateTime value; 61, 97 and 85 are
        /// only initial capacities, so the lists still hold zero items and grow past those sizes
        /// when needed.
        /// </summary>
        public CpuMetricsInFile()
        {
            LastUpdated = DateTime.MinValue;
            PastHour = new List<CpuUsageStatistic>(61);
            PastDay = new List<CpuUsageStatistic>(97);
            PastWeek = new List<CpuUsageStatistic>(85);
        }

        public CpuMetricsInFile(ValueMetrics cpuMetrics)
        {
            // Each value set here is replaced below before the constructor returns.
            LastUpdated = DateTime.MinValue;
            PastHour = new List<CpuUsageStatistic>(61);
            PastDay = new List<CpuUsageStatistic>(97);
            PastWeek = new List<CpuUsageStatistic>(85);

            LastUpdated = cpuMetrics.LastUpdated;

            // Each series is read through a single GetData call, and the result is used for both
            // the count and the items.
            var pastHour = cpuMetrics.PastHour.GetData();
            // The new list is sized to the source count, so 45 items give capacity 45 and filling
            // it never reallocates; an empty series gives an empty list.
            PastHour = new List<CpuUsageStatistic>(pastHour.Count);
            for (int i = 0; i < pastHour.Count; i++)
            {
                // An item that cannot be cast to CpuUsageStatistic makes the constructor throw, so
                // the caller never receives a half-filled object.
                PastHour.Add((CpuUsageStatistic)pastHour[i]);
            }


            var pastDay = cpuMetrics.PastDay.GetData();
            PastDay = new List<CpuUsageStatistic>(pastDay.Count);
            for (int i = 0; i < pastDay.Count; i++)
            {
                PastDay.Add((CpuUsageStatistic)pastDay[i]);
            }

            var pastWeek = cpuMetrics.PastWeek.GetData();
            PastWeek = new List<CpuUsageStatistic>(pastWeek.Count);
            for (int i = 0; i < pastWeek.Count; i++)
            {
                PastWeek.Add((CpuUsageStatistic)pastWeek[i]);
            }
        }

        public DateTime LastUpdated { get; set; }

        public List<CpuUsageStatistic> PastDay { get; set; }

        public List<CpuUsageStatistic> PastHour { get; set; }

        public List<CpuUsageStatistic> PastWeek { get; set; }
    }

    /// <summary>
    /// Same layout and copy rules as CpuMetricsInFile, with items cast to DiskUsageStatistic;
    /// MetricsInFile.Disks stores one instance per key.
    /// </summary>
    public class DiskMetricsInFile
    {
        public DiskMetricsInFile()
        {
            LastUpdated = DateTime.MinValue;
            PastHour = new List<DiskUsageStatistic>(61);
            PastDay = new List<DiskUsageStatistic>(97);
            PastWeek = new List<DiskUsageStatistic>(85);
        }

        public DiskMetricsInFile(ValueMetrics diskMetrics)
        {
            LastUpdated = DateTime.MinValue;
            PastHour = new List<DiskUsageStatistic>(61);
            PastDay = new List<DiskUsageStatistic>(97);
            PastWeek = new List<DiskUsageStatistic>(85);

            LastUpdated = diskMetrics.LastUpdated;

            var pastHour = diskMetrics.PastHour.GetData();
            PastHour = new List<DiskUsageStatistic>(pastHour.Count);
            for (int i = 0; i < pastHour.Count; i++)
            {
                PastHour.Add((DiskUsageStatistic)pastHour[i]);
            }

            var pastDay = diskMetrics.PastDay.GetData();
            PastDay = new List<DiskUsageStatistic>(pastDay.Count);
            for (int i = 0; i < pastDay.Count; i++)
            {
                PastDay.Add((DiskUsageStatistic)pastDay[i]);
            }

            var pastWeek = diskMetrics.PastWeek.GetData();
            PastWeek = new List<DiskUsageStatistic>(pastWeek.Count);
            for (int i = 0; i < pastWeek.Count; i++)
            {
                PastWeek.Add((DiskUsageStatistic)pastWeek[i]);
            }
        }

        public DateTime LastUpdated { get; set; }

        public List<DiskUsageStatistic> PastDay { get; set; }

        public List<DiskUsageStatistic> PastHour { get; set; }

        public List<DiskUsageStatistic> PastWeek { get; set; }
    }

    /// <summary>
    /// Memory counterpart of the two classes above, holding MemoryUsageStatistic items;
    /// MetricsInFile keeps a single instance of it rather than a keyed set.
    /// </summary>
    public class MemoryMetricsInFile
    {
        public MemoryMetricsInFile()
        {
            LastUpdated = DateTime.MinValue;
            PastHour = new List<MemoryUsageStatistic>(61);
            PastDay = new List<MemoryUsageStatistic>(97);
            PastWeek = new List<MemoryUsageStatistic>(85);
        }

        public MemoryMetricsInFile(ValueMetrics memoryMetrics)
        {
            LastUpdated = DateTime.MinValue;
            PastHour = new List<MemoryUsageStatistic>(61);
            PastDay = new List<MemoryUsageStatistic>(97);
            PastWeek = new List<MemoryUsageStatistic>(85);

            LastUpdated = memoryMetrics.LastUpdated;
            var pastHour = memoryMetrics.PastHour.GetData();
            PastHour = new List<MemoryUsageStatistic>(pastHour.Count);

            for (int i = 0; i < pastHour.Count; i++)
            {
                PastHour.Add((MemoryUsageStatistic)pastHour[i]);
            }

            var pastDay = memoryMetrics.PastDay.GetData();
            PastDay = new List<MemoryUsageStatistic>(pastDay.Count);

            for (int i = 0; i < pastDay.Count; i++)
            {
                PastDay.Add((MemoryUsageStatistic)pastDay[i]);
            }

            var pastWeek = memoryMetrics.PastWeek.GetData();
            PastWeek = new List<MemoryUsageStatistic>(pastWeek.Count);

            for (int i = 0; i < pastWeek.Count; i++)
            {
                PastWeek.Add((MemoryUsageStatistic)pastWeek[i]);
            }
        }

        public DateTime LastUpdated { get; set; }

        public List<MemoryUsageStatistic> PastDay { get; set; }

        public List<MemoryUsageStatistic> PastHour { get; set; }

        public List<MemoryUsageStatistic> PastWeek { get; set; }
    }

    /// <summary>
    /// Root object for one Name and Address, joining the per-resource history objects above.
    /// </summary>
    public class MetricsInFile : INameAddress
    {
        /// <summary>
        /// Name and Address stay null here, while every nested object and dictionary is created, so
        /// callers can add entries or read series straight away.
        /// </summary>
        public MetricsInFile()
        {
            Memory = new MemoryMetricsInFile();
            CpuOverall = new CpuMetricsInFile();

            // Keys use the default string comparer, which is case-sensitive, so keys differing
            // only in case become separate entries; Add with an existing key throws, while the
            // indexer replaces the value.
            CpuCores = new Dictionary<string, CpuMetricsInFile>();
            Disks = new Dictionary<string, DiskMetricsInFile>();
            Networks = new Dictionary<string, NetworkMetricsInFile>();
            PingResponseTimes = new Dictionary<string, PingResponseTimeMetricsInFile>();
        }

        public string Name { get; set; }
        public string Address { get; set; }
        public MemoryMetricsInFile Memory { get; set; }
        public CpuMetricsInFile CpuOverall { get; set; }
        public Dictionary<string, CpuMetricsInFile> CpuCores { get; set; }
        public Dictionary<string, DiskMetricsInFile> Disks { get; set; }
        public Dictionary<string, NetworkMetricsInFile> Networks { get; set; }
        public Dictionary<string, PingResponseTimeMetricsInFile> PingResponseTimes { get; set; }
    }
}
