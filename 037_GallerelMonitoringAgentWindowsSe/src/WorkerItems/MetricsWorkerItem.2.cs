/*
 * Turns each enabled active server's recent sample histories into running metrics and, once the
 * save interval has passed, writes all of them to a JSON metrics file. Run blocks re-entry with
 * _isRunning. It first passes each history queue and its newest timestamp to the matching metrics
 * object, then may snapshot those metrics into file models through CreateMetricsInFile. The server
 * list belongs to SourceManager and is copied with ToList before each pass. Per-key metrics
 * entries are created only once their history holds data.
 */
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Metrics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Gallerel.MonitoringAgent.WindowsServer.WorkerItems;

public class MetricsWorkerItem : WorkItem
{
    /// <summary>
    /// The check in SaveMetricsIfNeeded uses a strict less-than, so a save happens on the first Run
    /// that comes more than two minutes after the last save; at exactly two minutes it does not
    /// save yet.
    /// </summary>
    private const int MetricsSaveIntervalMinutes = 2;

    private readonly ExtendedServiceSettings _settings;
    private readonly SourceManager _sourceManager;
    /// <summary>
    /// Re-entry guard: Run returns at once while an earlier pass still holds it, and finally clears
    /// it even after an exception.
    /// </summary>
    private bool _isRunning;
    /// <summary>
    /// It starts at construction time, so the first file is written only after one full interval,
    /// not on the first Run.
    /// </summary>
    private DateTime _lastSave = DateTime.UtcNow;

    internal MetricsWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
        : base(interval, currentUser, ref settings)
    {
        WorkItemName = nameof(MetricsWorkerItem);
        _settings = (ExtendedServiceSettings)settings;
        _sourceManager = sourceManager;
    }

    /// <summary>
    /// Writes through Log only when DebugFlag.DebugMode is set; otherwise the message is dropped.
    /// </summary>
    protected void LogDebug(string msg)
    {
        if (DebugFlag.DebugMode)
        {
            Log(msg);
        }
    }

    private static void ProcessMemoryMetrics(WindowsServerEntry windowsServer)
    {
        // While the history is empty nothing is pushed and the metrics stay as they were.
        var lastMemoryEntry = windowsServer.MemoryUsageLastHistory.GetLastOrDefault();
        if (lastMemoryEntry != null)
        {
            windowsServer.MemoryMetrics.PushData(
                windowsServer.MemoryUsageLastHistory,
                lastMemoryEntry.LogDateTime);
        }
    }

    private static void ProcessCpuOverallMetrics(WindowsServerEntry windowsServer)
    {
        var lastCpuOverallEntry = windowsServer.CpuUsageOverallLastHistory.GetLastOrDefault();
        if (lastCpuOverallEntry != null)
        {
            windowsServer.CpuOverallMetrics.PushData(
                windowsServer.CpuUsageOverallLastHistory,
                lastCpuOverallEntry.LogDateTime);
        }
    }

    private static void ProcessCpuCoresMetrics(WindowsServerEntry windowsServer)
    {
        foreach (var core in windowsServer.CpuUsageCoresHistory)
        {
            ProcessMetricHistoryItem(core.Key, core.Value, windowsServer.CpuCoresMetrics);
        }
    }

    private static void ProcessDisksMetrics(WindowsServerEntry windowsServer)
    {
        foreach (var disk in windowsServer.DisksUsageLastHistory)
        {
            ProcessMetricHistoryItem(disk.Key, disk.Value, windowsServer.DisksMetrics);
        }
    }

    private static void ProcessNetworksMetrics(WindowsServerEntry windowsServer)
    {
        foreach (var network in windowsServer.NetworksUsageLastHistory)
        {
            ProcessMetricHistoryItem(network.Key, network.Value, windowsServer.NetworksMetrics);
        }
    }

    private static void ProcessPingResponseTimesMetrics(WindowsServerEntry windowsServer)
    {
        foreach (var pingResponseTime in windowsServer.PingResponseTimesHistory)
        {
            ProcessMetricHistoryItem(pingResponseTime.Key, pingResponseTime.Value, windowsServer.PingResponseTimesMetrics);
        }
    }

    /// <summary>
    /// Shared by the keyed collections (cores, disks, networks, ping). The whole queue goes to
    /// PushData along with the LogDateTime of its newest entry.
    /// </summary>
    private static void ProcessMetricHistoryItem(string key, FixedSizedQueue<IStatistic> history, Dictionary<string, ValueMetrics> metricsDict)
    {
        var lastEntry = history.GetLastOrDefault();
        if (lastEntry != null)
        {
            // A key seen for the first time with data gets a fresh ValueMetrics, so a key whose
            // history is always empty never appears in the file.
            if (!metricsDict.ContainsKey(key))
            {
                metricsDict.Add(key, new ValueMetrics());
            }

            metricsDict[key].PushData(history, lastEntry.LogDateTime);
        }
    }

    private static void ProcessAllMetricsForServer(WindowsServerEntry windowsServer)
    {
        ProcessMemoryMetrics(windowsServer);
        ProcessCpuOverallMetrics(windowsServer);
        ProcessCpuCoresMetrics(windowsServer);
        ProcessDisksMetrics(windowsServer);
        ProcessNetworksMetrics(windowsServer);
        ProcessPingResponseTimesMetrics(windowsServer);
    }

    /// <summary>
    /// A new MetricsModel is built on every save from the metrics as they stand now. _lastSave
    /// moves only after the write returns. If the write throws, Run logs the error and the next Run
    /// tries again.
    /// </summary>
    private void SaveMetricsToFile()
    {
        var metrics = new MetricsModel();
        // Like ProcessMetricsForAllServers, the query is copied with ToList before it is
        // enumerated.
        foreach (var windowsServer in (from s in _sourceManager._activeWindowsServers
                                      where s.Enabled
                                      select s).ToList())
        {
            var metricsInFile = CreateMetricsInFile(windowsServer);
            metrics.Metrics.Add(metricsInFile);
        }

        SourceManager.WriteToMetricsFileJson(metrics);
        _lastSave = DateTime.UtcNow;
    }

    /// <summary>
    /// Memory and CpuOverall are always present, even when nothing was ever pushed. The keyed
    /// sections hold only keys that already have metrics.
    /// </summary>
    private MetricsInFile CreateMetricsInFile(WindowsServerEntry windowsServer)
    {
        var server = new MetricsInFile
        {
            Name = windowsServer.Name,
            Address = windowsServer.Address,
            Memory = new MemoryMetricsInFile(windowsServer.MemoryMetrics),
            CpuOverall = new CpuMetricsInFile(windowsServer.CpuOverallMetrics)
        };

        AddCpuCoresMetrics(server, windowsServer);
        AddDisksMetrics(server, windowsServer);
        AddNetworksMetrics(server, windowsServer);
        AddPingResponseTimesMetrics(server, windowsServer);

        return server;
    }

    private static void AddCpuCoresMetrics(MetricsInFile server, WindowsServerEntry windowsServer)
    {
        foreach (var core in windowsServer.CpuCoresMetrics)
        {
            server.CpuCores.Add(core.Key, new CpuMetricsInFile(core.Value));
        }
    }

    private static void AddDisksMetrics(MetricsInFile server, WindowsServerEntry windowsServer)
    {
        foreach (var disk in windowsServer.DisksMetrics)
        {
            server.Disks.Add(disk.Key, new DiskMetricsInFile(disk.Value));
        }
    }

    private static void AddNetworksMetrics(MetricsInFile server, WindowsServerEntry windowsServer)
    {
        foreach (var network in windowsServer.NetworksMetrics)
        {
            server.Networks.Add(network.Key, new NetworkMetricsInFile(network.Value));
        }
    }

    private static void AddPingResponseTimesMetrics(MetricsInFile server, WindowsServerEntry windowsServer)
    {
        foreach (var pingResponseTime in windowsServer.PingResponseTimesMetrics)
        {
            server.PingResponseTimes.Add(pingResponseTime.Key, new PingResponseTimeMetricsInFile(pingResponseTime.Value));
        }
    }

    protected override void Run()
    {
        if (_isRunning)
        {
            return;
        }

        try
        {
            _isRunning = true;
            // The stopwatch times processing plus any save, and the result is logged only in debug
            // mode.
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // Processing comes before the save, so a file written in this pass includes this
            // pass's data. If processing throws, the save is skipped for this Run.
            ProcessMetricsForAllServers();
            SaveMetricsIfNeeded();

            LogDebug($"Time used to archive graph data {stopWatch.Elapsed.TotalMilliseconds} ms");
            stopWatch.Stop();
        }
        catch (Exception ex)
        {
            LogError("Cannot archive graph data", ex);
        }
        finally
        {
            _isRunning = false;
        }
    }

    private void ProcessMetricsForAllServers()
    {
        foreach (var windowsServer in (from s in _sourceManager._activeWindowsServers where s.Enabled select s).ToList())
        {
            ProcessAllMetricsForServer(windowsServer);
        }
    }

    private void SaveMetricsIfNeeded()
    {
        // Example: last save at minute 0 with an interval of 2. A Run at minute 2 does nothing,
        // and a Run at minute 2.1 saves and resets _lastSave.
        if (_lastSave.AddMinutes(MetricsSaveIntervalMinutes) < DateTime.UtcNow)
        {
            SaveMetricsToFile();
        }
    }
}
