/*
 * Folds each enabled server's latest memory, processor, per-core, disk, network and ping history
 * into that server's metrics objects on every Run. On a slower cadence it writes all of them to
 * the graph metrics file. Run updates every enabled server first, then SaveMetricsIfNeeded checks
 * _lastSave against MetricsSaveIntervalMinutes. Only when that interval has passed does
 * SaveMetricsToFile build one MetricsInFile per server and hand the whole MetricsModel to
 * SourceManager.WriteToMetricsFileJson. The metrics dictionaries live on each WindowsServerEntry,
 * so this class holds only the save timestamp and a running flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Metrics;
using log4net;

namespace Gallerel.MonitoringAgent.WindowsServer.WorkerItems;

public class MetricsWorkerItem : WorkItem
{
    private readonly ExtendedServiceSettings _settings;
    private readonly SourceManager _sourceManager;
    private bool _isRunning;
    private const int MetricsSaveIntervalMinutes = 2;
    private const string MetricsArchiveOperation =
        "Operation=ArchiveGraphData";
    /// <summary>
    /// Set at construction, so the first file write waits a full interval after the worker item is
    /// created. It moves only after a successful write.
    /// </summary>
    private DateTime _lastSave = DateTime.UtcNow;

    internal MetricsWorkerItem(ref SourceManager sourceManager,
        double interval, string currentUser, ref IServiceSettings settings)
        : base(interval, currentUser, ref settings)
    {
        WorkItemName = "MetricsWorkerItem";
        // The cast throws InvalidCastException if the settings object is not an
        // ExtendedServiceSettings.
        _settings = (ExtendedServiceSettings)settings;
        _sourceManager = sourceManager;
    }

    protected void LogDebug(string msg)
    {
        if (DebugFlag.DebugMode)
        Log(msg, LogLevel.Debug);
    }
    
    private static void ProcessMemoryMetrics(WindowsServerEntry windowsServer)
    {
        // Nothing is pushed while the history is empty; otherwise the whole queue is passed,
        // stamped with its newest entry's LogDateTime.
        var memoryStatistic = windowsServer.MemoryUsageLastHistory.GetLastOrDefault();
        if (memoryStatistic != null)
            windowsServer.MemoryMetrics.PushData(windowsServer.MemoryUsageLastHistory, memoryStatistic.LogDateTime);
    }

    private static void ProcessCpuOverallMetrics(WindowsServerEntry windowsServer)
    {
        var cpuStatistic = windowsServer.CpuUsageOverallLastHistory.GetLastOrDefault();
        if (cpuStatistic != null)
            windowsServer.CpuOverallMetrics.PushData(windowsServer.CpuUsageOverallLastHistory, cpuStatistic.LogDateTime);
    }

    private static void ProcessCpuCoresMetrics(WindowsServerEntry windowsServer)
    {
        foreach (var cpuCore in windowsServer.CpuUsageCoresHistory)
        {
            ProcessMetricHistoryItem(cpuCore.Key, cpuCore.Value, windowsServer.CpuCoresMetrics);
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
        foreach (var ping in windowsServer.PingResponseTimesHistory)
        {
            ProcessMetricHistoryItem(ping.Key, ping.Value, windowsServer.PingResponseTimesMetrics);
        }
    }

    /// <summary>
    /// Shared step for the keyed histories (cores, disks, networks, pings): it skips a key whose
    /// queue is empty, creates a ValueMetrics the first time a key is seen, then pushes the queue
    /// stamped with its newest entry's time. Keys are never removed from metricsDict here, so a
    /// disk that disappears keeps its last metrics.
    /// </summary>
    private static void ProcessMetricHistoryItem(string key, FixedSizedQueue<IStatistic> history, 
        Dictionary<string, ValueMetrics> metricsDict)
    {
        var statistic = history.GetLastOrDefault();
        if (statistic == null)
            return;

        if (!metricsDict.TryGetValue(key, out var value))
        {
            value = new ValueMetrics();
            metricsDict.Add(key, value);
        }

        value.PushData(history, statistic.LogDateTime);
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

    private void SaveMetricsToFile()
    {
        var metrics = new MetricsModel();

        // A failure for one server is logged and that server is left out, so one bad entry does
        // not stop the file from being written for the rest.
        foreach (var windowsServer in _sourceManager._activeWindowsServers.Where(s => s.Enabled).ToList())
        {
            try
            {
                var metricsInFile = CreateMetricsInFile(windowsServer);
                metrics.Metrics.Add(metricsInFile);
            }
            catch (Exception ex)
            {
                LogError($"Cannot build graph metrics payload for server '{windowsServer?.Name ?? "Unknown"}' ({windowsServer?.Address ?? "Unknown"}). This server will be skipped for this archive run.", ex);
            }
        }

        // Runs even when every server failed or none is enabled, writing a model with an empty
        // list.
        SourceManager.WriteToMetricsFileJson(metrics);
        LogDebug($"Archived graph metrics for {metrics.Metrics.Count} server(s) to '{SourceManager.GetMetricsFilePathForDiagnostics()}'.");
        // Set only after the write returns. If WriteToMetricsFileJson throws, Run's catch logs it,
        // _lastSave keeps its old value and the next Run tries to save again.
        _lastSave = DateTime.UtcNow;
    }
    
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

    /// <summary>
    /// Copies each core's ValueMetrics into a file model under the same key; the disk, network and
    /// ping methods below do the same for their dictionaries.
    /// </summary>
    private static void AddCpuCoresMetrics(MetricsInFile server, WindowsServerEntry windowsServer)
    {
        foreach (var cpuCore in windowsServer.CpuCoresMetrics)
        {
            server.CpuCores.Add(cpuCore.Key, new CpuMetricsInFile(cpuCore.Value));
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
        foreach (var ping in windowsServer.PingResponseTimesMetrics)
        {
            server.PingResponseTimes.Add(ping.Key, new PingResponseTimeMetricsInFile(ping.Value));
        }
    }

    protected override void Run()
    {
        var sw = Stopwatch.StartNew();
        // Skips this tick while the flag is set, before the try, so the finally block does not
        // clear the flag of the run still in progress.
        if (_isRunning) return;

        try
        {
            _isRunning = true;
            
            // Pushes an operation tag and the enabled-server count onto log4net's nested
            // diagnostic context so log lines written in this block carry them. Disposal at the
            // end of the try block pops it.
            using var ndcScope =
                NDC.Push(
                    $"{MetricsArchiveOperation}|EnabledServers={_sourceManager._activeWindowsServers.Count(s => s.Enabled)}");

            ProcessMetricsForAllServers();

            SaveMetricsIfNeeded();
            LogDebug($"Time used to archive graph data {sw.Elapsed.TotalMilliseconds} ms");
        }
        catch (Exception ex)
        {
            // Measured from the last successful save, so the log shows how stale the graph file
            // is: a last save at 10:00 and a failure at 10:07 logs 7.0.
            var minutesSinceLastSuccessfulArchive = (DateTime.UtcNow - _lastSave).TotalMinutes;
            LogError($"Cannot archive graph data. MetricsPath='{SourceManager.GetMetricsFilePathForDiagnostics()}', EnabledServers={_sourceManager._activeWindowsServers.Count(s => s.Enabled)}, LastSuccessfulArchiveUtc='{_lastSave:O}', MinutesSinceLastSuccessfulArchive={minutesSinceLastSuccessfulArchive:F1}, ElapsedMs={sw.Elapsed.TotalMilliseconds:F0}.", ex);
        }
        finally
        {
            _isRunning = false;
            sw.Stop();
        }
    }

    private void ProcessMetricsForAllServers()
    {
        var activeWindowsServers = _sourceManager._activeWindowsServers.Where(s => s.Enabled).ToList();

        foreach (var windowsServer in activeWindowsServers)
        {
            ProcessAllMetricsForServer(windowsServer);
        }
    }

    private void SaveMetricsIfNeeded()
    {
        // Strictly more than two minutes: with _lastSave at 10:00:00, a run at 10:02:00 skips and
        // one at 10:02:01 saves. The check happens only when Run fires, so the real spacing is the
        // first run after the two minutes.
        if (_lastSave.AddMinutes(MetricsSaveIntervalMinutes) < DateTime.UtcNow)
            SaveMetricsToFile();
    }
}
