/*
 * Represents one monitored Windows server: its identity, the settings that drive its monitoring,
 * and the live readings, rolling histories and metric summaries gathered for it. The constructor
 * creates the history queues and metric containers up front so they can be filled without null
 * checks, while many other lists stay null until something assigns them. Json.NET attributes split
 * the class in two. Identity and configuration properties are written and read. Properties marked
 * JsonIgnore, which cover nearly all live state, are left out of the JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Gallerel.Libraries.Models.Generic.Queues;

using Newtonsoft.Json;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.WindowsServer.Models.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Metrics;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;

namespace Gallerel.MonitoringAgent.WindowsServer.Models
{
    public class WindowsServerObject : INameAddress
    {
        /// <summary>
        /// Defaults are set before any property is assigned. When Json.NET builds the object
        /// through this constructor, a document with no Enabled key leaves Enabled true.
        /// PollingInterval is ignored by Json.NET, so it stays 30 after deserialization unless code
        /// changes it.
        /// </summary>
        public WindowsServerObject()
        {
            Enabled = true;
            PollingInterval = 30;
            // The two single-series histories are each created with the argument 300. The per-key
            // dictionaries below start empty, and this class adds no keys to them.
            MemoryUsageLastHistory = new FixedSizedQueue<IStatistic>(300);
            CpuUsageOverallLastHistory = new FixedSizedQueue<IStatistic>(300);
            CpuUsageCoresHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>();
            DisksUsageLastHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>();
            NetworksUsageLastHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>();
            PingResponseTimesHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>();
            // Metric containers also start empty. CpuUsageCores, NetworkUsage, EventLogs,
            // PingResponseTimes and the IIS lists are not created here and read as null until
            // assigned.
            MemoryMetrics = new ValueMetrics();
            CpuOverallMetrics = new ValueMetrics();
            CpuCoresMetrics = new Dictionary<string, ValueMetrics>();
            DisksMetrics = new Dictionary<string, ValueMetrics>();
            DisksUsage = new List<DiskUsage>();
            NetworksMetrics = new Dictionary<string, ValueMetrics>();
            PingResponseTimesMetrics = new Dictionary<string, ValueMetrics>();
            CertificatesUsages = new CertificatesUsageLists();
            // PowerShells is serialized. After deserialization it holds the scripts listed in the
            // document, or stays empty when the key is absent.
            PowerShells = new List<PowerShellScript>();
        }
        [JsonIgnore]
        public bool								IsUpdating						{ get; set; }
        [JsonIgnore]
        public int								PollingInterval					{ get; set; }
        // Machine
        public String							Name							{ get; set; }
        public String							Address							{ get; set; }
        public string							Description						{ get; set; }
        [JsonIgnore]
        public WindowsServiceDetail				WindowsServices					{ get; set; }
        [JsonIgnore]
        public List<WindowsScheduledTask>		WindowsScheduledTasks			{ get; set; }
        /// <summary>
        /// This attribute applies to MemoryUsage below, not to the comment between them. The same
        /// holds for the attribute above ProcessorsInformation.
        /// </summary>
        [JsonIgnore]
        // Statistics
        public MemoryUsage						MemoryUsage						{ get; set; }
        /// <summary>
        /// Each reading comes as a triple: the latest value, a rolling history queue and a
        /// ValueMetrics summary. For per-core, per-disk, per-network and per-ping data, the history
        /// and the metrics are dictionaries keyed by string.
        /// </summary>
        [JsonIgnore]
        public FixedSizedQueue<IStatistic>		MemoryUsageLastHistory			{ get; set; }
        [JsonIgnore]
        public ValueMetrics						MemoryMetrics					{ get; set; }
        [JsonIgnore]
        public CpuUsage							CpuUsageOverall					{ get; set; }
        [JsonIgnore]
        public FixedSizedQueue<IStatistic>		CpuUsageOverallLastHistory		{ get; set; }
        [JsonIgnore]
        public ValueMetrics						CpuOverallMetrics				{ get; set; }
        [JsonIgnore]
        public List<CpuUsage>					CpuUsageCores					{ get; set; }
        [JsonIgnore]
        public Dictionary<String, ValueMetrics>	CpuCoresMetrics					{ get; set; }
        [JsonIgnore]
        public Dictionary<String, FixedSizedQueue<IStatistic>> CpuUsageCoresHistory { get; set; }
        [JsonIgnore]
        public List<DiskUsage>					DisksUsage						{ get; set; }
        [JsonIgnore]
        public Dictionary<String, ValueMetrics>	DisksMetrics					{ get; set; }
        [JsonIgnore]
        public Dictionary<String, FixedSizedQueue<IStatistic>> DisksUsageLastHistory	{ get; set; }
        [JsonIgnore]
        public List<NetworkUsage>				NetworkUsage					{ get; set; }
        [JsonIgnore]
        public CertificatesUsageLists			CertificatesUsages				{ get; set; }
        [JsonIgnore]
        public Dictionary<String, FixedSizedQueue<IStatistic>> NetworksUsageLastHistory { get; set; }
        [JsonIgnore]
        public Dictionary<String, ValueMetrics>	NetworksMetrics					{ get; set; }

        /// <summary>
        /// A new Application is built on every read, copied from Name, Description and
        /// ApplicationId. Edits to the returned object are not written back here, and two reads
        /// never return the same instance.
        /// </summary>
        [JsonIgnore]
        public Application                      Application                     { get {
                                                                                          return new Application() {
                                                                                                                       Name = this.Name
                                                                                                                       ,Description = this.Description
                                                                                                                       ,ApplicationId = this.ApplicationId
                                                                                                                       };
                                                                                          
                                                                                      } }
        /// <summary>
        /// This is not serialized, so it is 0 after deserialization until code sets it, and
        /// Application then copies that 0.
        /// </summary>
        [JsonIgnore]
        public int                              ApplicationId                   { get; set; }
        /// <summary>
        /// The constructor does not create this list, so it reads as null until assigned.
        /// </summary>
        [JsonIgnore]
        public List<int>                        CertificateApplicationIds       { get; set; }
        
        [JsonIgnore]
        public Resource Resource { get; set; }
        [JsonIgnore]
        public String							HostName						{ get; set; }
        [JsonIgnore]
        // Server
        public String							ProcessorsInformation			{ get; internal set; }
        [JsonIgnore]
        public List<EventLogData>				EventLogs						{ get; set; }
        [JsonIgnore]
        public List<PingResponseTime>           PingResponseTimes				{ get; internal set; }
        /// <summary>
        /// Unlike the other history collections, this one has no JsonIgnore, so Json.NET writes it
        /// out together with the configuration. Its setter is internal, so only this assembly can
        /// replace the dictionary.
        /// </summary>
        public Dictionary<String, FixedSizedQueue<IStatistic>> PingResponseTimesHistory { 
            get; 
            internal set; }

        [JsonIgnore]
        public Dictionary<String, ValueMetrics>	PingResponseTimesMetrics		{ get; set; }

        [JsonIgnore]
        public Data.IIS IIS { get; set; }

        [JsonIgnore]
        public List<ApplicationPoolDetails> ApplicationPools { get; set; }

        [JsonIgnore]
        public List<IISWebSite> WebSites { get; set; }

        [JsonIgnore]
        public List< IISFtpSite>        FtpSites { get; set; }

        [JsonIgnore]
        public List<PowerShellUsage> PowerShellsUsages { get; set; }

        /// <summary>
        /// From here to the end, every property is configuration and is serialized. Enabled
        /// defaults to true from the constructor, while EnabledRestartServer, RestartDuration and
        /// the two uptime strings default to false, 0 and null.
        /// </summary>
        public bool                             Enabled                         { get; set; }
        public bool                             EnabledRestartServer            { get; set; }
        public string                           UptimeWarningTimeSpan           { get; set; }
        public string                           UptimeErrorTimeSpan             { get; set; }
        public int                              RestartDuration                 { get; set; }
        // Configurations
        public FreeQuotaLimit					FreeDisk						{ get; set; }
        public CertificateUsage					CertificateUsage				{ get; set; }

        /// <summary>
        /// If the document omits this key, it stays null, because the constructor does not create
        /// it.
        /// </summary>
        public List<SpecificFreeLimit>			FreeDiskSpecifics				{ get; set; }
        public FreeQuotaLimit					FreeMemory						{ get; set; }

        public CpuUsageLimit					CpuUsageLimitOverall			{ get; set; }
        public CpuUsageLimit					CpuUsageLimitCores				{ get; set; }

        public NetworkUsageQuotaLimit			NetworkUsageLimit				{ get; set; }

        public WindowsServicesOptions			WindowsServicesOptions			{ get; set; }
        public WindowsScheduledTaskOptions WindowsScheduledTaskOptions { get; set; }
        public List<WindowsScheduledTaskFilter> WindowsScheduledTaskFilters { get; set; }
        public List<WindowsScheduledTaskSpecific> WindowsScheduledTaskSpecifics { get; set; }

        public List<EventLogOptions>			EventLogOptions					{ get; set; }
        public List<PingOptions>				PingOptions						{ get; set; }
        public IISOptions IISOptions { get; set; }

        /// <summary>
        /// Both properties are serialized with the configuration and stay null unless the document
        /// or code supplies them.
        /// </summary>
        public List<CPUZInformation>			CpuInformation					{ get; set; }
        public WindowsServerInfo				WindowsServerInfo				{ get; set; }

        /// <summary>
        /// Among the configuration lists, only this one is created by the constructor.
        /// FreeDiskSpecifics, EventLogOptions, PingOptions and the scheduled-task lists are null
        /// when the document leaves them out.
        /// </summary>
        public List<PowerShellScript> PowerShells { get; set; }
    }
}
