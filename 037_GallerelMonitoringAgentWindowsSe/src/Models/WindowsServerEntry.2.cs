/*
 * Represents one monitored Windows server: its connection settings and, in memory, everything
 * collected from it. Only the public members (enabled flag, name, description, address and
 * credentials) take part in JSON serialization, while the collected data sits in internal members
 * marked JsonIgnore. The constructor prepares the rolling histories, metric dictionaries,
 * certificate lists and hardware lists. Snapshots such as memory, overall CPU, services, event
 * logs, ping results and IIS data start null until something assigns them. Per-core, per-drive,
 * per-adapter and per-ping-target data is keyed by string, with each history dictionary paired
 * with a metrics dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Metrics;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;


namespace Gallerel.MonitoringAgent.WindowsServer.Models;

public class WindowsServerEntry : INameAddress
{
    public WindowsServerEntry()
    {
        // Queue capacity is fixed at construction, and both single-series histories get the same
        // size. The per-key dictionaries start empty, so a queue must be created for each new key
        // before samples are added.
        MemoryUsageLastHistory = new FixedSizedQueue<IStatistic>(300); // 300 seconds -> 5 min
        CpuUsageOverallLastHistory = new FixedSizedQueue<IStatistic>(300); // 300 seconds -> 5 min
        CpuUsageCoresHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>(); // Histories for Cpu Cores
        DisksUsageLastHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>(); // Histories for Logical Drives
        NetworksUsageLastHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>(); // Histories for Network Adapters
        PingResponseTimesHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>(); // Histories for Ping targets

        // Metrics
        MemoryMetrics = new ValueMetrics();
        CpuOverallMetrics = new ValueMetrics();
        CpuCoresMetrics = new Dictionary<string, ValueMetrics>(); // Metrics for Cpu Cores
        CpuUsageCores = new List<CpuUsage>();
        DisksMetrics = new Dictionary<string, ValueMetrics>(); // Metrics for Logical Drives
        DisksUsage = new List<DiskUsage>();
        NetworksMetrics = new Dictionary<string, ValueMetrics>(); // Metrics for Network Adapters
        PingResponseTimesMetrics = new Dictionary<string, ValueMetrics>(); // Metrics for Ping targets

        // Certificate
        CertificatesUsages = new CertificatesUsageLists();
        // Starts empty and is kept separate from ApplicationId, which is what the Application
        // getter uses.
        CertificateApplicationIds = new List<int>();

        // CPUZInformation
        ProcessorDetails = new List<CPUZInformation>();
        MemoryModules = new List<MemoryModuleInformation>();
        DiskDrives = new List<DiskDriveInformation>();
        DiskVolumes = new List<DiskVolumeInformation>();


    }
    /// <summary>
    /// Enabled through Password are the only public members, so they are what System.Text.Json
    /// writes and reads for this type; everything else is internal.
    /// </summary>
    public bool Enabled { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Address { get; set; }
    public bool UseAuthentication { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }

    [JsonIgnore]
    internal bool IsUpdating { get; set; }

    [JsonIgnore]
    internal WindowsServiceDetail WindowsServices { get; set; }

    [JsonIgnore]
    internal List<WindowsScheduledTask> WindowsScheduledTasks { get; set; }

    // Memory Usage
    [JsonIgnore]
    internal MemoryUsage MemoryUsage { get; set; }
    [JsonIgnore]
    internal FixedSizedQueue<IStatistic> MemoryUsageLastHistory { get; set; }
    [JsonIgnore]
    internal ValueMetrics MemoryMetrics { get; set; }


    // Overall CPU Usage
    [JsonIgnore]
    internal CpuUsage CpuUsageOverall { get; set; }
    [JsonIgnore]
    internal FixedSizedQueue<IStatistic> CpuUsageOverallLastHistory { get; set; }
    [JsonIgnore]
    internal ValueMetrics CpuOverallMetrics { get; set; }

    // CPU Usage in Cores
    [JsonIgnore]
    internal List<CpuUsage> CpuUsageCores { get; set; }
    [JsonIgnore]
    internal Dictionary<string, ValueMetrics> CpuCoresMetrics { get; set; }
    [JsonIgnore]
    internal Dictionary<string, FixedSizedQueue<IStatistic>> CpuUsageCoresHistory { get; set; }

    // Disk Usage
    [JsonIgnore]
    internal List<DiskUsage> DisksUsage { get; set; }
    [JsonIgnore]
    internal Dictionary<string, ValueMetrics> DisksMetrics { get; set; }
    [JsonIgnore]
    internal Dictionary<string, FixedSizedQueue<IStatistic>> DisksUsageLastHistory { get; set; }

    // NetworkUsage
    [JsonIgnore]
    internal List<NetworkUsage> NetworkUsage { get; set; }

    // Certificate
    [JsonIgnore]
    internal CertificatesUsageLists CertificatesUsages { get; set; }
    [JsonIgnore]
    internal Dictionary<string, FixedSizedQueue<IStatistic>> NetworksUsageLastHistory { get; set; }
    [JsonIgnore]
    internal Dictionary<string, ValueMetrics> NetworksMetrics { get; set; }

    // Gallerel Application Metadata

    [JsonIgnore]
    internal Application Application
    {
        // Builds a new Application on every read from Name, Description and ApplicationId. Setting
        // fields on the returned object therefore does not change this entry; set ApplicationId or
        // Name here instead.
        get
        {
            return new Application()
            {
                Name = this.Name,
                Description = this.Description,
                ApplicationId = this.ApplicationId
            };
        }

    }

    [JsonIgnore]
    internal int ApplicationId { get; set; }
    [JsonIgnore]
    internal List<int> CertificateApplicationIds { get; set; }

    // Gallerel Resource Metadata
    [JsonIgnore]
    internal Resource Resource { get; set; }

    // CPUZ Information
    [JsonIgnore]
    internal string HostName { get; set; }
    [JsonIgnore]
    internal DateTime LastBootUpTime { get; set; }
    [JsonIgnore]
    internal string ProcessorsInformation { get; set; }
    [JsonIgnore]
    internal List<CPUZInformation> ProcessorDetails { get; set; }
    [JsonIgnore]
    internal List<MemoryModuleInformation> MemoryModules { get; set; }
    [JsonIgnore]
    internal List<DiskDriveInformation> DiskDrives { get; set; }
    [JsonIgnore]
    internal List<DiskVolumeInformation> DiskVolumes { get; set; }

    // Event Log
    [JsonIgnore]
    internal List<EventLogData> EventLogs { get; set; }

    // Ping Results
    [JsonIgnore]
    internal List<PingResponseTime> PingResponseTimes { get; set; }
    /// <summary>
    /// Lacks JsonIgnore unlike its neighbours, but as an internal property it is still skipped by
    /// System.Text.Json's default handling.
    /// </summary>
    internal Dictionary<string, FixedSizedQueue<IStatistic>> PingResponseTimesHistory { get; set; }
    [JsonIgnore]
    internal Dictionary<string, ValueMetrics> PingResponseTimesMetrics { get; set; }

    // IIS
    [JsonIgnore]
    internal IIS IIS { get; set; }

    [JsonIgnore]
    internal List<IISApplicationPool> ApplicationPools { get; set; }

    [JsonIgnore]
    internal List<IISWebsite> WebSites { get; set; }
    /// <summary>
    /// Filters WebSites on IsFTP and returns a new list on each call. It returns null while
    /// WebSites is unassigned, and an empty list when no site is FTP.
    /// </summary>
    internal List<IISWebsite> GetFtpSites()
    {
        return this.WebSites?.Where(f => f.IsFTP)?.ToList();
    }

    [JsonIgnore]
    internal List<PowerShellUsage> PowerShellsUsages { get; set; }

}
