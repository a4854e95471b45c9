/*
 * Collects BizTalk monitoring data that background update code pushes in, and serves it as one
 * Source object when GetSource is called. Each update method replaces one resource list and sets
 * its done flag. GetSource polls every 100 ms until IsFullyUpdated sees the eleven required flags
 * set, or throws after 60 seconds, then concatenates the lists in a fixed order.
 * ApplicationsUpdate clears most flags through RequireFullUpdate when the set of applications
 * changes, so the next GetSource waits for fresh data. Instance, spool and tracking statistics sit
 * in locked buffers that each Get method drains, and Init reloads persisted metrics from
 * Metrics.json.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using ICSharpCode.SharpZipLib.Zip;


using Microsoft.BizTalk.ExplorerOM;

using Microsoft.EnterpriseSingleSignOn.Interop; // <ComReference Reference="SSOCLILib.dll">

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Helpers;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.WorkItems;
using Gallerel.MonitoringAgent.BizTalk.Connectors;
using Gallerel.MonitoringAgent.BizTalk.Connectors.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models.Metrics;
using System.IO;
using Application = Gallerel.Libraries.Contracts.DataContracts.Application;
using Pipeline = Microsoft.BizTalk.ExplorerOM.Pipeline;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers;

/// <summary>
/// Logging goes through the inherited Log method; LogDebug below writes only when the debug flag is
/// on.
/// </summary>
public class SourceManager : Log4NetLogger
{
    /// <summary>
    /// A single Source instance reused for every call: GetSource and EmptySource overwrite its
    /// lists and return the same object each time.
    /// </summary>
    private readonly Source _source;

    /// <summary>
    /// Readonly dictionary, so ResourcesUpdateHosts merges into it in place instead of replacing
    /// it.
    /// </summary>
    private readonly Dictionary<string, Resource> _resourcesHosts;
    /// <summary>
    /// These lists are replaced wholesale by their update methods, which store the caller's list
    /// reference rather than a copy.
    /// </summary>
    private List<Resource> _resourcesGroup;
    private List<Resource> _resourcesInstances;
    private List<Resource> _resourcesReceiveLocation;
    private List<Resource> _resourcesSendPortGroup;
    private List<Resource> _resourcesOrchestration;
    private List<Resource> _resourcesSendPorts;
    private List<Resource> _resourcesHealthCheck;
    private List<Resource> _resourcesAssembliesCheck;
    private List<Resource> _resourcesTracking;
    private List<Resource> _resourcesHealthCheckThrottling;
    private List<Resource> _resourcesHealthCheckSpool;
    private List<Resource> _resourcesApplications;
    /// <summary>
    /// Stays null until UpdatePipelines is first called, because the constructor does not
    /// initialise it.
    /// </summary>
    private List<BizTalkPipelineTracking> _pipelineTracking;
    /// <summary>
    /// Keyed by ApplicationId and passed by ref to SqlConnector in the constructor;
    /// ApplicationsUpdate mutates this one dictionary in place and never reassigns it.
    /// </summary>
    public Dictionary<int, Application> _applications;
    #region flags
    /// <summary>
    /// Each flag is set by its matching update method; _resourcesUpdateApplicationsDone and
    /// _resourcesUpdateTrackingCheckDone are not part of the IsFullyUpdated check.
    /// </summary>
    private bool _resourcesUpdateApplicationsDone;
    private bool _resourcesUpdateInstancesDone;
    private bool _resourcesUpdateReceiveLocationsDone;
    private bool _resourcesUpdateSendPortGroupsDone;
    private bool _resourcesUpdateOrchestrationsDone;
    private bool _resourcesUpdateSendPortsDone;
    private bool _resourcesUpdateTrackingCheckDone;
    private bool _resourcesUpdateHealthCheckDone;
    private bool _resourcesUpdateHealthCheckAssembliesDone;
    private bool _resourcesUpdatePipelineTrackingDone;
    private bool _resourcesUpdateHealthCheckThrottlingDone;
    private bool _resourcesUpdateHealthCheckSpoolDone;
    private bool _performanceCounterUpdateDone;
    /// <summary>
    /// Only read and written through GetThrottlingState and ThrottlingStateUpdate.
    /// </summary>
    private bool IsThrottling;
    /// <summary>
    /// Set by ForceResourceUpdate and cleared by the next GetSource, so it skips the wait exactly
    /// once.
    /// </summary>
    private bool _skipUpdateWait;
    #endregion
    public string BizTalkGroupName { get; set; }
    /// <summary>
    /// Replaced as a whole by PerformanceCountersUpdate; its history queues are filled by
    /// PushSpoolMetrics and PushTrackingDataMetrics under _performanceCountersLock.
    /// </summary>
    public BizTalkPerformanceCounters _performanceCountersMetrics { get; set; }
    public List<InstancesStatistic> _instancesMetrics { get; set; }
    public List<SpoolStatistic> _spoolMetrics { get; set; }
    public List<TrackingDataStatistic> _trackingDataMetrics { get; set; }
    public IBizTalkConnector Connector { get; set; }
    public ExtendedServiceSettings _settings { get; set; }
    public WorkItemController workItemController { get; set; }


    public string _assemblyCacheKey { get; set; } // Used to tag all assembly resource ids with a unique key tied to this check iteration



    /// <summary>
    /// Always placed first in the resource list that GetSource builds.
    /// </summary>
    internal Resource AgentResource { get; set; }

    /// <summary>
    /// Starts true so the first GetSource waits for data. GetSource sets it false once
    /// IsFullyUpdated passes, and RequireFullUpdate sets it back to true.
    /// </summary>
    public bool Updating { get; set; }


    /// <summary>
    /// One lock per buffer, so pushes of different metric kinds do not block each other. The spool
    /// and tracking pushes take their buffer lock and this lock one after the other, never nested.
    /// </summary>
    private readonly object _performanceCountersLock = new object();
    private readonly object _instancesMetricsLock = new object();
    private readonly object _spoolMetricsLock = new object();
    private readonly object _trackingDataMetricsLock = new object();

    /// <summary>
    /// The settings cast requires the caller to pass an ExtendedServiceSettings; any other
    /// implementation makes the cast throw.
    /// </summary>
    public SourceManager(ref IServiceSettings settings, ref WorkItemController workItemController) : base(ref settings, "SourceManager")
    {
        this.workItemController = workItemController;
        _settings = (ExtendedServiceSettings)settings;
        Updating = true;
        _applications = new Dictionary<int, Application>();

        _resourcesGroup = [];
        _resourcesApplications = [];

        _resourcesHosts = [];
        _resourcesInstances = [];
        _resourcesReceiveLocation = [];
        _resourcesSendPortGroup = [];
        _resourcesOrchestration = [];
        _resourcesSendPorts = [];
        _resourcesHealthCheck = [];
        _resourcesAssembliesCheck = [];
        _resourcesHealthCheckSpool = [];
        _resourcesTracking = [];
        // Filling the fixed tracking resources here sets their list and flag at construction, so
        // tracking never holds up GetSource.
        ResourcesUpdateTracking();
        _resourcesHealthCheckThrottling = [];

        _performanceCountersMetrics = new BizTalkPerformanceCounters();

        // Extensions marks that the source carries applications and categories alongside
        // resources.
        _source = new Source
        {
            Extensions = SourceExtensions.Applications | SourceExtensions.Categories
        };

        _instancesMetrics = [];
        _spoolMetrics = [];
        _trackingDataMetrics = [];

        // Created after _applications exists, because the dictionary is handed to the connector by
        // ref.
        Connector = new SqlConnector(ref settings, ref _applications);
        // A new GUID per SourceManager instance.
        _assemblyCacheKey = Guid.NewGuid().ToString();
    }
    /// <summary>
    /// Exposed so code outside this class can lock the same object while reading or replacing the
    /// performance counters.
    /// </summary>
    internal object PerformanceCountersLock => _performanceCountersLock;
    protected void LogDebug(string msg)
    {
        if (DebugFlag.DebugMode)
        {
            Log(msg);
        }
    }
    /// <summary>
    /// Returns the shared _source, refilled on each call. Unless a manual refresh set
    /// _skipUpdateWait, it first blocks the calling thread until all required update flags are set.
    /// </summary>
    public Source GetSource()
    {
        // While disabled, no waiting happens and every list is emptied.
        if (!_settings.Enabled) return EmptySource();

        var stopWatch = new Stopwatch();
        stopWatch.Start();

        LogDebug("GetSource()");
        //When user clicked manual refresh, skip waiting for background update
        if (_skipUpdateWait)
        {
            _skipUpdateWait = false;
            LogDebug("GetSource() - skipping Updating wait due to manual refresh trigger");
        }
        else
        {
            // Polls every 100 ms. For example, if the last flag is set 2.3 s after the call, the
            // loop exits after about 23 sleeps and leaves Updating false for later calls.
            while (Updating)
            {
                if (IsFullyUpdated())
                {
                    Updating = false;
                    break;
                }

                //No response in 60 secs

                if (stopWatch.Elapsed.TotalSeconds > 60)
                {
                    // Dumps every flag, including the applications flag that IsFullyUpdated does
                    // not check, so the log shows which update never reported.
                    var errorInfo = $"_resourcesUpdateApplicationsDone: {_resourcesUpdateApplicationsDone}\r\n_resourcesUpdateReceiveLocationsDone: {_resourcesUpdateReceiveLocationsDone}\r\n_resourcesUpdateSendPortGroupsDone: {_resourcesUpdateSendPortGroupsDone}\r\n_resourcesUpdateOrchestrationsDone: {_resourcesUpdateOrchestrationsDone}\r\n_resourcesUpdateSendPortsDone: {_resourcesUpdateSendPortsDone}\r\n_resourcesUpdateHealthCheckDone: {_resourcesUpdateHealthCheckDone}\r\n_resourcesUpdateHealthCheckAssembliesDone: {_resourcesUpdateHealthCheckAssembliesDone}\r\n_resourcesUpdateHealthCheckThrottlingDone: {_resourcesUpdateHealthCheckThrottlingDone}\r\n_resourcesUpdateTrackingDone: {_resourcesUpdateTrackingCheckDone}\r\n_performanceCounterUpdateDone: {_performanceCounterUpdateDone}\r\n_resourcesUpdatePipelineTrackingDone: {_resourcesUpdatePipelineTrackingDone}\r\n_resourcesUpdateHealthCheckSpoolDone: {_resourcesUpdateHealthCheckSpoolDone}\r\n";
                    throw new TimeoutException($"Timeout while waiting for the internal source, status: {errorInfo}, waited for more than 60 seconds");
                }

                // Checked on each pass so that disabling the agent during the wait returns an
                // empty source instead of timing out.
                if (!_settings.Enabled) return EmptySource();

                Thread.Sleep(100);
            }
        }

        // Milliseconds spent waiting before assembly starts, logged next to the total time below.
        var timerUpdateTimeExit = stopWatch.Elapsed.TotalMilliseconds;

        // Categories are rebuilt on every call from the InstancesByService setting.
        _source.Categories = CategoriesHelper.CreateCategories(_settings.InstancesByService);
        _source.Applications = _applications.Select(kv => kv.Value).ToList();



        // The output order is fixed: agent, applications, group, hosts, send ports, receive
        // locations, send port groups, orchestrations, instances, health checks, assemblies,
        // throttling, spool, tracking, then pipelines.
        List<Resource> resources = [
            AgentResource // Add agent resource first
        ];

        // Application resources whose name begins with "BizTalk Group [" are left out; the group
        // itself comes from _resourcesGroup on the next line.
        resources.AddRange(_resourcesApplications.Where(a => !a.Name.StartsWith("BizTalk Group [")));
        resources.AddRange(_resourcesGroup);
        resources.AddRange(_resourcesHosts.Select(kv => kv.Value));
        resources.AddRange(_resourcesSendPorts);
        resources.AddRange(_resourcesReceiveLocation);
        resources.AddRange(_resourcesSendPortGroup);
        resources.AddRange(_resourcesOrchestration);
        resources.AddRange(_resourcesInstances);
        resources.AddRange(_resourcesHealthCheck);
        resources.AddRange(_resourcesAssembliesCheck);
        resources.AddRange(_resourcesHealthCheckThrottling);
        resources.AddRange(_resourcesHealthCheckSpool);
        resources.AddRange(_resourcesTracking);
        // Pipeline tracking entries are converted to resources on each call, not cached.
        resources.AddRange(PipelineHelper.ConvertToResource(_pipelineTracking, _settings));

        _source.Resources = resources;

        if (timerUpdateTimeExit > 0)
        {
            LogDebug($"Time used to deliver source {stopWatch.Elapsed.TotalMilliseconds} ms after waiting for data update in {timerUpdateTimeExit} ms");
        }
        else
        {
            LogDebug($"Time used to deliver source {stopWatch.Elapsed.TotalMilliseconds} ms");
        }

        stopWatch.Stop();

        return _source;
    }
    private Source EmptySource()
    {
        // Overwrites the shared source's lists with empty ones, so earlier resources are dropped.
        _source.Resources = [];
        _source.Categories = [];
        _source.Applications = [];

        LogDebug("Time used to empty source since the agent is disabled");

        return _source;
    }
    internal void UpdatePipelines(List<BizTalkPipelineTracking> list)
    {
        // Keeps only entries whose ApplicationId is a key in _applications with a non-null value;
        // entries for unknown applications are dropped.
        _resourcesUpdatePipelineTrackingDone = true;
        _pipelineTracking = list
            .Where(p => _applications.ContainsKey(p.ApplicationId) && _applications[p.ApplicationId] != null)
            .ToList();
    }
    internal void PushInstanceMetrics(List<InstancesStatistic> list)
    {
        // Appends under the lock so pushes from other threads and a concurrent drain do not
        // interleave.
        lock (_instancesMetricsLock)
        {
            LogDebug($"PushInstanceMetrics: _instancesMetrics counts before push is {_instancesMetrics.Count}");
            _instancesMetrics.AddRange(list);
            LogDebug($"PushInstanceMetrics: new _instancesMetrics counts After pushing (list) is {_instancesMetrics.Count} added (list) counts {list.Count}");
        }
    }
    /// <summary>
    /// Drain semantics: returns copies of every buffered entry and then empties the buffer. For
    /// example, pushes of 3 and then 2 entries make one call return 5 and the next call return 0.
    /// </summary>
    internal List<InstancesStatistic> GetInstancesMetrics()
    {
        var forReturn = new List<InstancesStatistic>();
        lock (_instancesMetricsLock)
        {
            LogDebug($"GetInstancesMetrics (cleaning): _instancesMetrics counts is {_instancesMetrics.Count}");
            forReturn = new List<InstancesStatistic>(_instancesMetrics.Count);

            for (int i = 0; i < _instancesMetrics.Count; i++)
            {
                var reference = _instancesMetrics[i];
                // Each entry is copied into a new object, so the caller's list shares no instances
                // with the buffer.
                forReturn.Add(new InstancesStatistic
                {
                    ApplicationId = reference.ApplicationId,
                    ServiceId = reference.ServiceId,
                    LogDateTime = reference.LogDateTime,
                    ActiveInstances = reference.ActiveInstances,
                    DehydratedOrchestrationInstances = reference.DehydratedOrchestrationInstances,
                    ReadyToRunInstances = reference.ReadyToRunInstances,
                    ScheduledInstances = reference.ScheduledInstances,
                    SuspendedResumableInstances = reference.SuspendedResumableInstances,
                    SuspendedNotResumableInstances = reference.SuspendedNotResumableInstances,
                });
            }

            LogDebug($"GetInstancesMetrics (return): list to return count is {forReturn.Count}");

            // A fresh list replaces the buffer rather than clearing it, so a list returned earlier
            // is never changed afterwards.
            _instancesMetrics = [];
            LogDebug($"GetInstancesMetrics (Cleaned): _instancesMetrics count is {_instancesMetrics.Count}");
        }
        return forReturn;
    }

    /// <summary>
    /// Each statistic goes both into the drainable buffer and into SpoolHistory of whichever
    /// counters object is current at that moment.
    /// </summary>
    internal void PushSpoolMetrics(List<SpoolStatistic> list)
    {
        lock (_spoolMetricsLock)
        {
            LogDebug($"PushSpoolMetrics: _spoolMetrics counts before push (list) is {_spoolMetrics.Count}");
            _spoolMetrics.AddRange(list);
            LogDebug($"PushSpoolMetrics: new _spoolMetrics counts After pushing (list) is {_spoolMetrics.Count}, added (list) counts: {list.Count}");
        }

        lock (_performanceCountersLock)
        {
            foreach (var metric in list)
            {
                _performanceCountersMetrics.SpoolHistory.Enqueue(metric);
            }
        }
    }
    /// <summary>
    /// Copies and drains the spool buffer in the same way as GetInstancesMetrics.
    /// </summary>
    internal List<SpoolStatistic> GetSpoolMetrics()
    {
        List<SpoolStatistic> forReturn;
        lock (_spoolMetricsLock)
        {
            LogDebug($"GetSpoolMetrics (cleaning): _spoolMetrics counts is {_spoolMetrics.Count}");
            forReturn = new List<SpoolStatistic>(_spoolMetrics.Count);

            for (int i = 0; i < _spoolMetrics.Count; i++)
            {
                var reference = _spoolMetrics[i];
                forReturn.Add(new SpoolStatistic
                {
                    LogDateTime = reference.LogDateTime,
                    SpoolCount = reference.SpoolCount
                });
            }

            LogDebug($"GetSpoolMetrics (return): list to return count is {forReturn.Count}");
            _spoolMetrics = [];
            LogDebug($"GetSpoolMetrics (Cleaned): _spoolMetrics count is {_spoolMetrics.Count}");
        }

        return forReturn;
    }

    /// <summary>
    /// Like PushSpoolMetrics, but fills the tracking buffer and TrackingDataHistory.
    /// </summary>
    internal void PushTrackingDataMetrics(List<TrackingDataStatistic> list)
    {
        lock (_trackingDataMetricsLock)
        {
            LogDebug($"PushTrackingDataMetrics: _trackingDataMetrics counts before push (list) is {_trackingDataMetrics.Count}");
            _trackingDataMetrics.AddRange(list);
            LogDebug($"PushTrackingDataMetrics: new _trackingDataMetrics counts After pushing (list) is {_trackingDataMetrics.Count} added (list) counts {list.Count}");
        }

        lock (_performanceCountersLock)
        {
            foreach (var metric in list)
            {
                _performanceCountersMetrics.TrackingDataHistory.Enqueue(metric);
            }
        }
    }
    /// <summary>
    /// Copies and drains the tracking buffer; a second call without new pushes returns an empty
    /// list.
    /// </summary>
    internal List<TrackingDataStatistic> GetTrackingDataMetrics()
    {
        List<TrackingDataStatistic> forReturn;
        lock (_trackingDataMetricsLock)
        {
            LogDebug($"GetTrackingDataMetrics (cleaning): _trackingDataMetrics counts is {_trackingDataMetrics.Count}");
            forReturn = new List<TrackingDataStatistic>(_trackingDataMetrics.Count);

            for (int i = 0; i < _trackingDataMetrics.Count; i++)
            {
                var reference = _trackingDataMetrics[i];
                forReturn.Add(new TrackingDataStatistic
                {
                    TrackingDataCount = reference.TrackingDataCount,
                    LogDateTime = reference.LogDateTime
                });
            }

            LogDebug($"GetTrackingDataMetrics (return): list to return count is {forReturn.Count}");
            _trackingDataMetrics = [];
            LogDebug($"GetTrackingDataMetrics (Cleaned): _trackingDataMetrics count is {_trackingDataMetrics.Count}");
        }

        return forReturn;
    }

    /// <summary>
    /// Startup entry point; it runs the one-time load of persisted metrics from Metrics.json.
    /// </summary>
    public void Init()
    {
        CheckForChanges(true);
    }

    public void Reload()
    {
        CheckForChanges(false);
    }
    /// <summary>
    /// Restores throttling, spool and tracking metrics from Metrics.json into
    /// _performanceCountersMetrics. Any failure during the read is logged as a warning and the
    /// agent starts with whatever was loaded before the failure.
    /// </summary>
    private void CheckForChanges(bool firstRun)
    {
        // Only process if this is the first run
        if (!firstRun) return;

        // HighAvailability + UseMonitorAgentDatabase = database-only mode (this agent is not the metrics owner)
        // UseMonitorAgentDatabase alone = role undecided yet, still load Metrics.json as bootstrap fallback
        if (_settings.HighAvailability && _settings.UseMonitorAgentDatabase)
        {
            Log("Metrics persistence mode: HIGH AVAILABILITY (database-only). Local Metrics.json file will not be read on startup.", Gallerel.Libraries.Models.Generic.Diagnostics.LogLevel.Information);
            return;
        }

        try
        {
            // A missing file makes the StreamReader throw, and null content fails at the loop
            // below; both end in the catch block.
            var data = ReadFromMetricsFileJson<MetricsModel>();

            // The null-conditional operators let this log line run even when the file held no
            // metrics; the loop after it then throws into the catch.
            Log($"Metrics persistence mode: FILE enabled. Successfully loaded {data?.Metrics?.Count} metrics from Metrics.json", Gallerel.Libraries.Models.Generic.Diagnostics.LogLevel.Information);

            foreach (var metric in data.Metrics)
            {
                if (metric.Throttling != null)
                {
                    // Example: a throttling entry last updated 8 days ago is skipped, while one
                    // from 6 days ago is loaded.
                    if (metric.Throttling.LastUpdated >= DateTime.UtcNow.AddDays(-7)) // Just to be sure that the metric is not older then 7 days
                        _performanceCountersMetrics.ThrottlingMetrics.Add(metric.Name, new ValueMetrics(metric.Throttling));
                }
            }
            if (data.Spool != null)
            {
                if (data.Spool.LastUpdated >= DateTime.UtcNow.AddDays(-7)) // Just to be sure that the metric is not older then 7 days
                    _performanceCountersMetrics.SpoolMetrics = new ValueMetrics(data.Spool);
            }
            if (data.TrackingData != null)
            {
                if (data.TrackingData.LastUpdated >= DateTime.UtcNow.AddDays(-7)) // Just to be sure that the metric is not older then 7 days
                    _performanceCountersMetrics.TrackingDataMetrics = new ValueMetrics(data.TrackingData);
            }
        }
        catch
        {
            Log("Metrics persistence mode: FILE enabled, but failed to read Metrics.json. Starting with empty metrics.", Gallerel.Libraries.Models.Generic.Diagnostics.LogLevel.Warning);
        }
    }

    /// <summary>
    /// Looks up the receive port by name inside the named application of the catalog.
    /// </summary>
    public static ReceivePort GetBtsReceivePortFromResource(BtsCatalogExplorer catalog, string resourceName, string applicationName)
    {
        return catalog.Applications[applicationName].ReceivePorts[resourceName];
    }
    public static SendPort GetBtsSendPortFromResource(BtsCatalogExplorer catalog, string resourceName, string applicationName)
    {
        return catalog.Applications[applicationName].SendPorts[resourceName];
    }
    /// <summary>
    /// Resolves an orchestration by name within an application. It finds the application id in
    /// _applications, then the matching orchestration resource, then reads a version string from
    /// that resource's Description. Returns null when the application or resource is unknown, or
    /// when no catalog orchestration matches.
    /// </summary>
    public BtsOrchestration GetBtsOrchestrationFromResource(BtsCatalogExplorer catalog, string resourceName, string applicationName)
    {
        // The first application with that name wins if several share it.
        var applicationEntry = _applications.FirstOrDefault(a => a.Value.Name == applicationName);
        if (applicationEntry.Value == null) return null;

        var orchestrationResource = _resourcesOrchestration
            .FirstOrDefault(x => x.Name == resourceName && x.ApplicationId == applicationEntry.Key);
        if (orchestrationResource == null) return null;

        var versionMatch = Regex.Match(orchestrationResource.Description, "Version: (.*?)\\s");
        var orchestrationVersion = versionMatch.Success ? versionMatch.Result("$1") : null;

        BtsOrchestration retval = null;
        if (string.IsNullOrEmpty(orchestrationVersion))
        {
            // Without a version, the plain name indexer of the catalog collection is used.
            retval = catalog.Applications[applicationName].Orchestrations[resourceName];
        }
        else
        {
            foreach (BtsOrchestration orchestration in catalog.Applications[applicationName].Orchestrations)
            {
                // With a version, the orchestration must have its FullName inside resourceName and
                // its assembly-qualified name must contain the version. The first such
                // orchestration is taken.
                if (resourceName.Contains(orchestration.FullName) && orchestration.AssemblyQualifiedName.Contains(orchestrationVersion))
                {
                    retval = orchestration;
                    break;
                }
            }
        }

        return retval;
    }
    /// <summary>
    /// Resource names may carry a bracketed index that selects among tracking entries sharing one
    /// pipeline name. For example, "Orders [1]" picks the second entry named "Orders", and a plain
    /// "Orders" picks the first. That entry's Version then selects the catalog pipeline.
    /// </summary>
    public Pipeline GetBtsPipelineFromResource(BtsCatalogExplorer catalog, string resourceName, string applicationName)
    {
        //Check if matches [index]
        var name = resourceName;
        // The lazy first group stops at the first whitespace followed by "[". So "My Pipe [2]"
        // splits into "My Pipe" and "2".
        var match = Regex.Match(resourceName, @"(.*?)\s\[(.*?)\]");
        int index = 0;
        if (match.Success)
        {
            name = match.Groups[1].Value;
            // A non-numeric bracket value makes int.Parse throw a FormatException.
            index = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0;
        }

        // Candidates keep the order of _pipelineTracking, so the bracket index refers to that
        // order.
        var candidates = _pipelineTracking.Where(x => x.Name == name).ToArray();

        var pipelineTracking = candidates[index];

        // Name - V-index
        int i = 0;
        // The loop leaves i at the first catalog pipeline whose full name equals the name and
        // whose assembly-qualified name contains the tracked version.
        for (; i < catalog.Pipelines.Count; i++)
        {
            // Example: Gallerel.Agents.BizTalk.PipelinesTest.TestPipeline, Gallerel.Agents.BizTalk.PipelinesTest, Version=1.0.0.1, Culture=neutral, PublicKeyToken=5bc1e4affd8e36bf
            if (name == catalog.Pipelines[i].FullName && catalog.Pipelines[i].AssemblyQualifiedName.Contains(pipelineTracking.Version))
            {
                break;
            }
        }

        return catalog.Pipelines[i];
    }

    /// <summary>
    /// Makes the host dictionary hold exactly the incoming entries while keeping the same instance.
    /// For example, existing {A, B} and incoming {B, C} remove A, overwrite B and add C. Hosts have
    /// no done flag, so this never affects the wait in GetSource.
    /// </summary>
    public void ResourcesUpdateHosts(Dictionary<string, Resource> resources)
    {
        foreach (var kv in _resourcesHosts.Where(r => !resources.ContainsKey(r.Key)).Select(r => r.Key).ToList())
        {
            _resourcesHosts.Remove(kv);
        }

        foreach (var key in _resourcesHosts.Select(f => f.Key).ToList())
        {
            // Safe to index: after the removal loop, every remaining key also exists in the
            // incoming dictionary.
            _resourcesHosts[key] = resources[key];
        }

        foreach (var item in resources.Where(f => !_resourcesHosts.ContainsKey(f.Key)))
        {
            _resourcesHosts.Add(item.Key, item.Value);
        }
    }
    /// <summary>
    /// Like the setters below, this stores the reference and then marks its category done for
    /// IsFullyUpdated.
    /// </summary>
    public void ResourcesUpdateSendPorts(List<Resource> resources)
    {
        _resourcesSendPorts = resources;
        _resourcesUpdateSendPortsDone = true;
    }
    public void ResourcesUpdateReceiveLocation(List<Resource> resources)
    {
        _resourcesReceiveLocation = resources;
        _resourcesUpdateReceiveLocationsDone = true;
    }
    public void ResourcesUpdateSendPortGroup(List<Resource> resources)
    {
        _resourcesSendPortGroup = resources;
        _resourcesUpdateSendPortGroupsDone = true;
    }
    public void ResourcesUpdateOrchestration(List<Resource> resources)
    {
        _resourcesOrchestration = resources;
        _resourcesUpdateOrchestrationsDone = true;
    }
    public void ResourcesUpdateInstances(List<Resource> resources)
    {
        _resourcesInstances = resources;
        _resourcesUpdateInstancesDone = true;
    }
    /// <summary>
    /// Replaces the group list with one resource named after the group. It sets no flag, so
    /// GetSource never waits on it.
    /// </summary>
    public void GroupUpdate(BizTalkGroup bizTalkGroup)
    {
        var resources = new List<Resource>
        {
            new() {
                // Uses the same ApplicationId as the fixed tracking resources.
                ApplicationId = int.MaxValue,
                Description = "BizTalk Group",
                Name = bizTalkGroup.Name,
                StatusCode = ResourceStatusCode.Unknown,
                CategoryId = BizTalkCategories.Group
            }
        };

        _resourcesGroup = resources;
    }
    /// <summary>
    /// Diffs the incoming applications against _applications and edits the existing dictionary in
    /// place. Removals, id changes, name changes and additions call RequireFullUpdate; a
    /// description change alone does not. For example, existing {1, 2} and incoming {2, 3} remove
    /// 1, compare 2 and add 3, which triggers two full-update resets.
    /// </summary>
    public void ApplicationsUpdate(Dictionary<int, Application> applications)
    {
        //Remove not existing Applications
        foreach (var kv in _applications.Where(f => !applications.ContainsKey(f.Key)).Select(f => f.Key).ToList())
        {
            RequireFullUpdate();
            _applications.Remove(kv);
        }

        //Update Applications
        foreach (var key in _applications.Select(f => f.Key).ToList())
        {
            // Safe to index the incoming dictionary here because the loop above removed every key
            // it lacks.
            if (_applications[key].ApplicationId != applications[key].ApplicationId)
            {
                RequireFullUpdate();
                _applications[key].ApplicationId = applications[key].ApplicationId;
            }

            if (_applications[key].Name != applications[key].Name)
            {
                RequireFullUpdate();
                _applications[key].Name = applications[key].Name;
            }

            // Description edits are copied without resetting flags, so they appear in the next
            // GetSource without any wait.
            if (_applications[key].Description != applications[key].Description)
            {
                _applications[key].Description = applications[key].Description;
            }
        }

        //Add Applications
        foreach (var item in applications.Where(f => !_applications.ContainsKey(f.Key)))
        {
            RequireFullUpdate();
            // The incoming Application object itself is stored, not a copy.
            _applications.Add(item.Key, item.Value);
        }

    }
    /// <summary>
    /// Derives Application entries from the resources, keyed by ApplicationId. Duplicate ids make
    /// ToDictionary throw after the list has been assigned but before the flag is set.
    /// </summary>
    public void ResourcesUpdateApplications(List<Resource> resources)
    {
        _resourcesApplications = resources;
        ApplicationsUpdate(resources.Select(x => new Application { ApplicationId = x.ApplicationId, Name = x.Name, Description = x.Description }).ToDictionary(y => y.ApplicationId, y => y));

        _resourcesUpdateApplicationsDone = true;
    }
    public void ResourcesUpdateHealthCheck(List<Resource> resources)
    {
        _resourcesHealthCheck = resources;
        _resourcesUpdateHealthCheckDone = true;
    }
    public void ResourcesUpdateHealthCheckSpool(List<Resource> resources)
    {
        _resourcesHealthCheckSpool = resources;
        _resourcesUpdateHealthCheckSpoolDone = true;
    }
    /// <summary>
    /// Lets a cycle that does not collect spool data still pass IsFullyUpdated. The previous spool
    /// resources are kept, and on the first cycle that means an empty list.
    /// </summary>
    public void MarkHealthCheckSpoolSkipped()
    {
        if (!_resourcesUpdateHealthCheckSpoolDone)
        {
            _resourcesUpdateHealthCheckSpoolDone = true;
        }
    }
    public void ResourcesUpdateAssembliesCheck(List<Resource> resources)
    {
        _resourcesAssembliesCheck = resources;
        _resourcesUpdateHealthCheckAssembliesDone = true;
    }
    public void ResourcesUpdateHealthCheckThrottling(List<Resource> resources)
    {
        _resourcesHealthCheckThrottling = resources;
        _resourcesUpdateHealthCheckThrottlingDone = true;
    }
    /// <summary>
    /// Builds six fixed tracking resources, all with status Unknown, and marks tracking done.
    /// Nothing else changes them.
    /// </summary>
    public void ResourcesUpdateTracking()
    {
        var resources = new List<Resource>
        {
            new() {
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Send Ports",
                StatusCode = ResourceStatusCode.Unknown,
                CategoryId = BizTalkCategories.Tracking
            },
            new() {
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Send ports Solicit/Response",
                StatusCode = ResourceStatusCode.Unknown,
                CategoryId = BizTalkCategories.Tracking
            },
            new() {
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Receive ports",
                StatusCode = ResourceStatusCode.Unknown,
                CategoryId = BizTalkCategories.Tracking
            },
            new() {
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Receive ports Request/Response",
                StatusCode = ResourceStatusCode.Unknown,
                CategoryId = BizTalkCategories.Tracking
            },
            new() {
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Orchestrations",
                StatusCode = ResourceStatusCode.Unknown,
                CategoryId = BizTalkCategories.Tracking
            },
            new() {
                ApplicationId = int.MaxValue,
                Description = string.Empty,
                Name = "Pipelines",
                StatusCode = ResourceStatusCode.Unknown,
                CategoryId = BizTalkCategories.Tracking
            }
        };

        _resourcesTracking = resources;
        _resourcesUpdateTrackingCheckDone = true;
    }
    /// <summary>
    /// Swaps the whole counters object under the lock. History queued by later spool and tracking
    /// pushes goes into this new object.
    /// </summary>
    public void PerformanceCountersUpdate(BizTalkPerformanceCounters counters)
    {
        lock (_performanceCountersLock)
        {
            _performanceCountersMetrics = counters;
        }

        _performanceCounterUpdateDone = true;
    }

    public bool GetThrottlingState()
    {
        return IsThrottling;
    }
    public void ThrottlingStateUpdate(bool isThrottling)
    {
        IsThrottling = isThrottling;
    }
    /// <summary>
    /// Applications and tracking flags are not part of this check, so GetSource does not wait for
    /// them.
    /// </summary>
    private bool IsFullyUpdated()
    {
        return _resourcesUpdateReceiveLocationsDone &&
               _resourcesUpdateSendPortGroupsDone &&
               _resourcesUpdateOrchestrationsDone &&
               _resourcesUpdateInstancesDone &&
               _resourcesUpdateSendPortsDone &&
               _resourcesUpdateHealthCheckDone &&
               _resourcesUpdateHealthCheckAssembliesDone &&
               _resourcesUpdateHealthCheckThrottlingDone &&
               _performanceCounterUpdateDone &&
               _resourcesUpdatePipelineTrackingDone &&
               _resourcesUpdateHealthCheckSpoolDone;
    }
    /// <summary>
    /// Clears nine of the flags and raises Updating, so the next GetSource waits until those
    /// categories report again. The health-check, assemblies, applications and tracking flags stay
    /// as they are. Repeated calls have the same effect as one.
    /// </summary>
    private void RequireFullUpdate()
    {
        // Logs only when EnableDebugOutput is set and DebugFlag.DebugMode is also on, since
        // LogDebug checks the latter.
        if (_settings.EnableDebugOutput) LogDebug("RequireFullUpdate from has been called, this is due to a change with the number of BizTalk Applications");
        Updating = true;
        _resourcesUpdateReceiveLocationsDone = false;
        _resourcesUpdateSendPortGroupsDone = false;
        _resourcesUpdateOrchestrationsDone = false;
        _resourcesUpdateInstancesDone = false;
        _resourcesUpdateSendPortsDone = false;
        _resourcesUpdateHealthCheckThrottlingDone = false;
        _performanceCounterUpdateDone = false;
        _resourcesUpdatePipelineTrackingDone = false;
        _resourcesUpdateHealthCheckSpoolDone = false;
    }

    /// <summary>
    /// Forces an immediate resource update by resetting the resource update flags.
    /// This triggers a fresh update cycle that will query all resources and clean up stale ones.
    /// Use this when the DB-polling thread detects new applications.
    /// </summary>
    public void ForceResourceUpdate()
    {
        LogDebug("ForceResourceUpdate called - resetting all resource update flags and enabling skip wait");
        
        // Reset the resource update flags to trigger a full update cycle
        _resourcesUpdateApplicationsDone = false;
        // Only these five flags are reset; Updating is not touched, so the wait in GetSource still
        // depends on its current value.
        _resourcesUpdateReceiveLocationsDone = false;
        _resourcesUpdateSendPortGroupsDone = false;
        _resourcesUpdateOrchestrationsDone = false;
        _resourcesUpdateSendPortsDone = false;
        
        // Enable skip wait to return resources immediately without waiting for the update
        _skipUpdateWait = true;
    }

    /// <summary>
    /// Returns the full path to Metrics.json.
    /// Prefers AppDomain.CurrentDomain.BaseDirectory.
    /// Falls back to process executable directory when BaseDirectory is unavailable.
    /// </summary>
    internal static string GetMetricsFilePath()
    {
        var baseDir = AppDomain.CurrentDomain.BaseDirectory;

        // If empty, fall back to process executable directory
        if (string.IsNullOrWhiteSpace(baseDir) || !Directory.Exists(baseDir))
        {
            try
            {
                // Any exception while inspecting the process lands in the catch below, which falls
                // back to the current working directory.
                var exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
                var exeDir  = !string.IsNullOrWhiteSpace(exePath) ? Path.GetDirectoryName(exePath) : null;
                if (!string.IsNullOrWhiteSpace(exeDir) && Directory.Exists(exeDir))
                    baseDir = exeDir;
                else
                    baseDir = Directory.GetCurrentDirectory();
            }
            catch
            {
                baseDir = Directory.GetCurrentDirectory();
            }
        }
        
        return Path.Combine(baseDir, "Metrics.json");
    }

    private static string ReadFromMetricsFile()
    {
        var metricsFilePath = GetMetricsFilePath();
        using StreamReader sr = new StreamReader(metricsFilePath);
        return sr.ReadToEnd();
    }
    private static void WriteToMetricsFile(string metrics)
    {
        var metricsFilePath = GetMetricsFilePath();
        // Creates the file or overwrites it completely; nothing is appended.
        File.WriteAllText(metricsFilePath, metrics);
    }
    public static void WriteToMetricsFileJson<T>(T settingsModel)
    {
        // The value must serialize to a JSON object for JObject.FromObject to succeed.
        // Formatting.None writes it as one compact line.
        WriteToMetricsFile(JObject.FromObject((object)settingsModel).ToString(Formatting.None));
    }
    private static T ReadFromMetricsFileJson<T>()
    {
        var content = ReadFromMetricsFile();
        // The type argument must match the JSON shape written by WriteToMetricsFileJson, which for
        // the startup load is MetricsModel.
        return JsonConvert.DeserializeObject<T>(content);
    }
}
