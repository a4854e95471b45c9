/*
 * Holds one monitored Windows server: the operator settings read from configuration, the account
 * used to reach it, and everything the agent collects while it runs. The constructor creates the
 * history queues, the per-instance metric dictionaries and the detail lists empty, so collectors
 * can add to them without creating them first. GetAccount turns the settings into a ServerAccount.
 * It returns null when authentication is off and throws when authentication is on but no password
 * can be read. Collected data lives in internal properties. Enabled, Name, Description, Address,
 * UseAuthentication, UserName and Password make up the public shape that is serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.MonitoringAgent.WindowsServer.IIS;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Metrics;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using IISApplicationPool = Gallerel.MonitoringAgent.WindowsServer.Models.Query.IISApplicationPool;

namespace Gallerel.MonitoringAgent.WindowsServer.Models
{
    /// <summary>
    /// Represents a Windows Server configuration entry from the settings.
    /// </summary>
    public class WindowsServerEntry : INameAddress
    {
        /// <summary>
        /// The queues are created with a size of 300, which matches the "last 300 results" history,
        /// and the dictionaries start empty, to get one entry per core instance, drive, interface
        /// or ping address. Properties not set here stay null until they are assigned, so readers
        /// must check them. These include NetworkUsage, PingResponseTimes, the IIS lists,
        /// EventLogs, MemoryUsage and CpuUsageOverall.
        /// </summary>
        public WindowsServerEntry()
        {
            // Memory Usage
            this.MemoryUsageLastHistory = new FixedSizedQueue<IStatistic>(300);
            this.MemoryMetrics = new ValueMetrics();

            // CPU Overall Usage
            this.CpuUsageOverallLastHistory = new FixedSizedQueue<IStatistic>(300);
            this.CpuOverallMetrics = new ValueMetrics();

            // CPU Core Usage
            this.CpuUsageCoresHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>();
            this.CpuCoresMetrics = new Dictionary<string, ValueMetrics>();
            this.CpuUsageCores = new List<CpuUsage>();

            // Disks Usage
            this.DisksUsageLastHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>();
            this.DisksMetrics = new Dictionary<string, ValueMetrics>();
            this.DisksUsage = new List<DiskUsage>();

            // Networks Usage
            this.NetworksUsageLastHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>();
            this.NetworksMetrics = new Dictionary<string, ValueMetrics>();

            // Ping Response Times
            this.PingResponseTimesHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>();
            this.PingResponseTimesMetrics = new Dictionary<string, ValueMetrics>();

            // Certificates Usage
            this.CertificatesUsages = new CertificatesUsageLists();
            this.CertificateApplicationIds = new List<int>();

            // CPU-Z Processors
            this.ProcessorDetails = new List<CPUZInformation>();

            // CPU-Z Memory Modules
            this.MemoryModules = new List<MemoryModuleInformation>();

            // Disks Usage
            this.DiskDrives = new List<DiskDriveInformation>();
            this.DiskVolumes = new List<DiskVolumeInformation>();
        }

        /// <summary>
        /// Configured By Operator
        /// </summary>
        public bool Enabled { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Hostname or IP address of the Windows Server.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// When true, the agent connects to <see cref="Address"/> with <see cref="UserName"/> and
        /// <see cref="Password"/>.
        /// </summary>
        public bool UseAuthentication { get; set; }

        /// <summary>
        /// NetBIOS or UPN account, e.g. <c>HUBADMIN</c> or
        /// <c>MEMBERSERVER01\\MonitoringUser</c> or <c>monitoring@example.local</c>
        /// </summary>
        public string UserName { get; set; }

        public ProtectedString? Password { get; set; }

        /// <summary>
        /// Returns null both when no Password is stored and when its Value is null, because of the
        /// null-conditional access.
        /// </summary>
        public string? GetPassword() => Password?.Value;

        /// <summary>
        /// The result depends only on UseAuthentication and the password; UserName is passed
        /// through unchecked, so a null or empty name still yields an account.
        /// </summary>
        public ServerAccount? GetAccount()
        {
            // With authentication off the stored password is never read, so a missing or empty one
            // has no effect.
            if (!UseAuthentication)
            {
                return null;
            }

            var password = GetPassword();

            // Catches both a missing Password and a stored empty string, so an account is never
            // built with a blank password.
            if (string.IsNullOrEmpty(password))
            {
                // The exception ends GetAccount, so no account is returned for this server; its
                // message names the server and the account but never the password.
                throw new InvalidOperationException(
                    $"Enter the password again for Windows Server '{Name}' ({Address}). " +
                    $"The account '{UserName}' has no password the agent can use, so the agent does not connect to this server.");
            }

            return new ServerAccount(
                userName: UserName,
                password: password);
        }

        /// <summary>
        /// Fetch Status
        /// </summary>
        [JsonIgnore]
        internal bool IsUpdating { get; set; }

        #region Windows Services

        /// <summary>
        /// The Windows Services status of the Windows Server.
        /// </summary>
        [JsonIgnore]
        internal WindowsServiceDetail? WindowsServices { get; set; }

        #endregion

        #region Windows Scheduled Tasks
        /// <summary>
        /// The Windows Scheduled Tasks of the Windows Server.
        /// </summary>
        [JsonIgnore]
        internal List<WindowsScheduledTask>? WindowsScheduledTasks { get; set; }
        #endregion

        #region Memory

        /// <summary>
        /// Total memory usage data for the Windows Server.
        /// </summary>
        [JsonIgnore]
        internal MemoryUsage? MemoryUsage { get; set; }

        /// <summary>
        /// Overall Memory Usage Statistics last 300 results.
        /// </summary>
        [JsonIgnore]
        internal FixedSizedQueue<IStatistic>? MemoryUsageLastHistory { get; set; }

        /// <summary>
        /// Memory Usage Metrics.
        /// </summary>
        [JsonIgnore]
        internal ValueMetrics? MemoryMetrics { get; set; }

        #endregion

        #region CPU Usage

        /// <summary>
        /// Overall CPU usage data for the Windows Server.
        /// </summary>
        [JsonIgnore]
        internal CpuUsage? CpuUsageOverall { get; set; }

        /// <summary>
        /// Overall Cpu Usage Statistics last 300 results.
        /// </summary>
        [JsonIgnore]
        internal FixedSizedQueue<IStatistic>? CpuUsageOverallLastHistory { get; set; }

        /// <summary>
        /// Overall CPU Usage Metrics.
        /// </summary>
        [JsonIgnore]
        internal ValueMetrics? CpuOverallMetrics { get; set; }

        /// <summary>
        /// CPU usage data for each individual CPU core.
        /// </summary>
        [JsonIgnore]
        internal List<CpuUsage>? CpuUsageCores { get; set; }

        /// <summary>
        /// CPU Usage Metrics for each core, using Instance as key.
        /// </summary>
        [JsonIgnore]
        internal Dictionary<string, ValueMetrics>? CpuCoresMetrics { get; set; }

        /// <summary>
        /// GLOBAL Core Total use for CPU Instances last 300 results.
        /// </summary>
        [JsonIgnore]
        internal Dictionary<string, FixedSizedQueue<IStatistic>>? CpuUsageCoresHistory { get; set; }

        #endregion

        #region Disk Usage

        /// <summary>
        /// Disk usage data for each physical disk.
        /// </summary>
        [JsonIgnore]
        internal List<DiskUsage>? DisksUsage { get; set; }

        /// <summary>
        /// Disk Usage Metrics for each disk, using Drive Name as key.
        /// </summary>
        [JsonIgnore]
        internal Dictionary<string, ValueMetrics>? DisksMetrics { get; set; }

        /// <summary>
        /// DRIVE Disk Instances last 300 results.
        /// </summary>
        [JsonIgnore]
        internal Dictionary<string, FixedSizedQueue<IStatistic>>? DisksUsageLastHistory { get; set; }

        #endregion

        #region Network Usage

        /// <summary>
        /// Network usage data for each network interface.
        /// </summary>
        [JsonIgnore]
        internal List<NetworkUsage>? NetworkUsage { get; set; }

        /// <summary>
        /// Network Usage Metrics for each interface, using Instance as key.
        /// </summary>
        [JsonIgnore]
        internal Dictionary<string, ValueMetrics>? NetworksMetrics { get; set; }

        /// <summary>
        /// NETWORK Instances (Network Interfaces) last 300 results.
        /// </summary>
        [JsonIgnore]
        internal Dictionary<string, FixedSizedQueue<IStatistic>>? NetworksUsageLastHistory { get; set; }

        #endregion

        /// <summary>
        /// Builds a new Application on every read from the current Name, Description and
        /// ApplicationId, so edits made to the returned object are not kept on this entry;
        /// ApplicationId reads as 0 until it is assigned.
        /// </summary>
        [JsonIgnore]
        internal Application Application
            => new()
            {
                Name = Name,
                Description = Description,
                ApplicationId = ApplicationId
            };

        /// <summary>
        /// A plain int that defaults to 0; Application copies it at each read, so it must be set
        /// before the Application is built.
        /// </summary>
        [JsonIgnore]
        internal int ApplicationId { get; set; }

        /// <summary>
        /// Created empty by the constructor, so it is never null unless a caller assigns null.
        /// </summary>
        [JsonIgnore]
        internal List<int> CertificateApplicationIds { get; set; }

        [JsonIgnore]
        internal Resource? Resource { get; set; }

        [JsonIgnore]
        internal string? HostName { get; set; }

        /// <summary>
        /// A DateTime, so it reads as DateTime.MinValue until a value is assigned.
        /// </summary>
        [JsonIgnore]
        internal DateTime LastBootUpTime { get; set; }

        /// <summary>
        /// ProcessorsInformation is a single string that may be null, while ProcessorDetails below
        /// is a list the constructor always creates.
        /// </summary>
        [JsonIgnore]
        internal string? ProcessorsInformation { get; set; }
        [JsonIgnore]
        internal List<CPUZInformation> ProcessorDetails { get; set; }


        #region Memory Details
        [JsonIgnore]
        internal List<MemoryModuleInformation> MemoryModules { get; set; }
        #endregion

        #region Disk Details
        /// <summary>
        /// Drives and volumes are kept in separate lists, and the constructor creates both empty.
        /// </summary>
        [JsonIgnore]
        internal List<DiskDriveInformation> DiskDrives { get; set; }
        [JsonIgnore]
        internal List<DiskVolumeInformation> DiskVolumes { get; set; }
        #endregion


        #region Certificates

        /// <summary>
        /// Created in the constructor, so it starts non-null despite the nullable type.
        /// </summary>
        [JsonIgnore]
        internal CertificatesUsageLists? CertificatesUsages { get; set; }

        #endregion

        #region IIS

        [JsonIgnore]
        internal Data.IIS? IIS { get; set; }

        [JsonIgnore]
        internal List<IISCertificateBinding>? IISBindings { get; set; }

        [JsonIgnore]
        internal List<IISApplicationPool>? ApplicationPools { get; set; }

        /// <summary>
        /// WebSites holds both web and FTP sites; GetFtpSites below picks out the ones whose IsFTP
        /// is true.
        /// </summary>
        [JsonIgnore]
        internal List<IISWebsite>? WebSites { get; set; }
        /// <summary>
        /// Returns null when WebSites is null, and otherwise a new list of the sites whose IsFTP is
        /// true, which is empty when there are none. Changing that list does not change WebSites,
        /// though the site objects are shared.
        /// </summary>
        internal List<IISWebsite>? GetFtpSites() => this.WebSites?.Where(f => f.IsFTP).ToList(); 

        #endregion

        #region PowerShell Data Scripts

        [JsonIgnore]
        internal List<PowerShellUsage>? PowerShellsUsages { get; set; }

        #endregion

        [JsonIgnore]
        internal List<EventLogData>? EventLogs { get; set; }


        #region Ping

        /// <summary>
        /// The history and metrics below use the ping address as key, so each target keeps a
        /// separate series.
        /// </summary>
        [JsonIgnore]
        internal List<PingResponseTime>? PingResponseTimes { get; set; }

        /// <summary>
        /// Keeps last 300 results for each Address to ping.
        /// </summary>
        internal Dictionary<string, FixedSizedQueue<IStatistic>>? PingResponseTimesHistory { get; set; }

        /// <summary>
        /// Ping Response Time Metrics for each Address to ping, using Address as key.
        /// </summary>
        [JsonIgnore]
        internal Dictionary<string, ValueMetrics>? PingResponseTimesMetrics { get; set; }

        #endregion 
    }
}
