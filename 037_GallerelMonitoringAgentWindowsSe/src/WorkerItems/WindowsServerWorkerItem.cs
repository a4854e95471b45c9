/*
 * Monitors one Windows server per run. Run and the two forced refreshes take one lock, fill the
 * shared server entry with the checks the group enables, and then call Publish. Publish turns that
 * entry into the server resource plus the helpers' resources and stores them, with the
 * configuration revision, as the server's snapshot in the SourceManager. Each check runs inside
 * Run or Try, so a failing call is logged and leaves an error entry or the previous value, and the
 * other checks still run. Histories of memory, CPU, disk, network and ping values are kept per key
 * in queues of at most HistorySize entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.Models.Snapshots;
using ORMi;
using Ping = Gallerel.MonitoringAgent.WindowsServer.Models.Query.Ping;

namespace Gallerel.MonitoringAgent.WindowsServer.WorkerItems
{
    /// <summary>
    /// Monitors one Windows server on the group's polling interval. Each run collects what the
    /// group's checks need (services, scheduled tasks, event logs, memory, CPU, disks, network,
    /// ping, certificates, IIS, PowerShell scripts) into the server entry, each check on its own
    /// so one failing call marks only its resources, then turns the entry into resources with the
    /// helpers and stores them as the server's snapshot in the SourceManager.
    /// </summary>
    public class WindowsServerWorkerItem : WorkItem
    {
        /// <summary>
        /// Length of every history queue created by History, so each key keeps at most the last 300
        /// statistics.
        /// </summary>
        private const int HistorySize = 300;
        /// <summary>
        /// Timeout of each ping in milliseconds, both for the pings to the configured addresses and
        /// for the reachability check in Answers.
        /// </summary>
        private const int PingTimeoutMs = 4000;

        private readonly SourceManager _sourceManager;
        /// <summary>
        /// Serializes Run, Refresh and the field swap in UpdateWindowsServer, so a run never sees
        /// the group, entry and revision change halfway.
        /// </summary>
        private readonly object _runLock = new object();
        private GroupConfiguration _group;
        private WindowsServerEntry _windowsServer;
        /// <summary>
        /// Revision the worker's configuration belongs to; Publish puts it into the snapshot, and
        /// the SourceManager drops snapshots older than the stored one.
        /// </summary>
        private long _configurationRevision;

        internal WindowsServerWorkerItem(ref GroupConfiguration group, ref WindowsServerEntry windowsServer, SourceManager sourceManager,
            long configurationRevision, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            // The server name is part of the work item name, which tells the workers of different
            // servers apart.
            WorkItemName = "WindowsServerWorkerItem " + windowsServer.Name;
            _group = group;
            _windowsServer = windowsServer;
            _sourceManager = sourceManager;
            _configurationRevision = configurationRevision;
        }

        /// <summary>
        /// Takes the changed configuration of the server and its group and collects again at once.
        /// </summary>
        internal void UpdateWindowsServer(GroupConfiguration group, WindowsServerEntry windowsServer, long configurationRevision)
        {
            lock (_runLock)
            {
                // A null group keeps the current one, so an update may change only the server
                // entry and revision.
                _group = group ?? _group;
                _windowsServer = windowsServer;
                _configurationRevision = configurationRevision;
            }

            // Runs outside the lock and reads the field just set, so the polling interval is the
            // one of the group now in use.
            UpdateInterval(Libraries.Common.Time.TimeHelper.SecondsToMilliseconds(_group.PollingInterval));
            RunNow();
        }

        /// <summary>
        /// Reads the services again after a service action and publishes the result.
        /// </summary>
        internal void ForceWindowsServiceUpdate() => Refresh(CollectWindowsServices);

        /// <summary>
        /// Reads the scheduled tasks again after a task action and publishes the result.
        /// </summary>
        internal void ForceWindowsScheduledTaskUpdate() => Refresh(CollectWindowsScheduledTasks);

        protected override void Run()
        {
            // While a forced refresh or a configuration update holds the lock, the scheduled run
            // waits for it and then uses the new state.
            lock (_runLock)
            {
                try
                {
                    // IsUpdating stays true while Collect runs and is reset in finally even when
                    // Collect throws.
                    _windowsServer.IsUpdating = true;
                    Collect(DateTime.Now);
                }
                catch (Exception ex)
                {
                    LogError($"Cannot monitor Windows Server '{_windowsServer.Name}' ({_windowsServer.Address}).", ex);
                }
                finally
                {
                    _windowsServer.IsUpdating = false;
                }

                // Publish runs after a failed Collect too, so the snapshot is renewed with
                // whatever the entry holds, including the error entries of failed checks.
                Publish();
            }
        }

        private void Refresh(Action<DateTime> collect)
        {
            lock (_runLock)
            {
                // Only the given check is collected again; the rest of the entry keeps the values
                // of the last full run before being published.
                collect(DateTime.Now);
                Publish();
            }
        }

        #region Collection

        private void Collect(DateTime startTime)
        {
            // The lambdas below capture these references; since UpdateWindowsServer swaps the
            // fields only under the run lock, they stay the same for the whole run.
            var group = _group;
            var server = _windowsServer;

            // Without a host name the server name is used as the host name.
            server.HostName ??= server.Name;
            // When the boot time cannot be read it keeps its previous value; while it is still
            // DateTime.MinValue, CreateServerResource skips the uptime thresholds.
            Try(() => server.LastBootUpTime = WindowsServerHelper.GetLastBootTimeUTC(server));

            // Both methods check their own Enabled flag, because ForceWindowsServiceUpdate and
            // ForceWindowsScheduledTaskUpdate call them without Collect.
            Try(() => CollectWindowsServices(startTime));
            Try(() => CollectWindowsScheduledTasks(startTime));

            if (group.EventLogOptions?.Any(e => e.Enabled) == true)
            {
                // On failure the event logs become a single entry named Event Log that carries the
                // exception, so the error is turned into a resource instead of the logs
                // disappearing.
                server.EventLogs = Run(() => EventLogHelper.QueryAsync(server.Address, server.GetAccount(), group.EventLogOptions).GetAwaiter().GetResult().ToList(),
                    ex => new List<EventLogData> { new EventLogData { Name = "Event Log", Exception = ex } });
            }

            // These comparisons are lifted over null: a missing FreeMemory, FreeDisk or
            // NetworkUsageLimit option compares as not None, so its check runs as when it is
            // enabled.
            if (group.FreeMemory?.EvaluationType != FreeEvaluationType.None) Try(CollectMemory);
            if (group.CpuUsageLimitOverall?.Enabled == true || group.CpuUsageLimitCores?.Enabled == true) Try(CollectCpu);
            if (group.FreeDisk?.EvaluationType != FreeEvaluationType.None || group.FreeDiskSpecifics?.Count > 0) Try(CollectDisks);
            if (group.NetworkUsageLimit?.EvaluationType != FreeEvaluationType.None) Try(() => CollectNetwork(startTime));
            if (group.PingOptions?.Any(p => p.Enabled) == true) Try(() => CollectPing(startTime));
            // Certificates are collected before IIS, so the IIS bindings can be matched with the
            // certificates of this same run.
            if (group.CertificateUsage?.Enabled == true) Try(CollectCertificates);
            if (group.IISOptions?.Enabled == true) Try(() => CollectIIS(startTime));

            if (group.PowerShellScriptCollections?.Any(c => c.Enabled) == true)
            {
                Try(() => server.PowerShellsUsages = PowerShellHelper.QueryAsync(group, server).GetAwaiter().GetResult());
            }
        }

        private void CollectWindowsServices(DateTime startTime)
        {
            if (_group.WindowsServicesOptions?.Enabled != true)
            {
                return;
            }

            // A failure while starting the query is turned into a faulted task, so the helper
            // receives it through the task in the same way as a failure of the query itself.
            var servicesTask = Run(() => WmiHelper().QueryAsync<Service>("SELECT Name, Description, DisplayName, PathName, StartMode, StartName, State, DelayedAutoStart FROM Win32_Service"),
                ex => Task.FromException<IEnumerable<Service>>(ex));
            // The continuation reads Result, so a faulted query also faults the task the helper
            // gets.
            _windowsServer.WindowsServices = WindowsServicesHelper.GetWindowsServices(servicesTask.ContinueWith(t => t.Result.Cast<object>()), _group, _windowsServer, startTime);
        }

        private void CollectWindowsScheduledTasks(DateTime startTime)
        {
            if (_group.WindowsScheduledTaskOptions?.Enabled != true)
            {
                return;
            }

            // No Run wrapper here; an exception leaves the previous task list and is caught by the
            // Try in Collect, or by nothing in a forced refresh.
            _windowsServer.WindowsScheduledTasks = WindowsScheduledTaskHelper.QueryAsync(_group, _windowsServer).GetAwaiter().GetResult().ToList();
        }

        private void CollectMemory()
        {
            var server = _windowsServer;
            server.MemoryUsage = Run(() =>
            {
                // First throws when the query returns no row; Run then turns that into a memory
                // entry with the exception.
                var memory = WmiHelper().Query<Memory>("SELECT FreePhysicalMemory, TotalVisibleMemorySize FROM Win32_OperatingSystem").First();
                return new MemoryUsage { FreeMemory = memory.FreeMemory, TotalMemory = memory.TotalMemory };
            }, ex => new MemoryUsage { Exception = ex });

            // A failed reading is published as an error, but it is never put into the history, so
            // the history holds only real values.
            if (!server.MemoryUsage.HasException)
            {
                server.MemoryUsageLastHistory.Enqueue(new MemoryUsageStatistic(server.MemoryUsage));
            }
        }

        private void CollectCpu()
        {
            var server = _windowsServer;
            server.CpuUsageCores = Run(() =>
            {
                var wmi = WmiHelper();
                var processors = wmi.Query<Processor>("SELECT Name, NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor").ToList();
                // Set inside the query lambda, so after a failure the processor text and the
                // overall usage keep the values of the previous run.
                server.ProcessorsInformation = string.Join(", ", processors.Select(p => $"{p.Name} ({p.NumberOfCores} cores, {p.NumberOfLogicalProcessors} logical processors)"));

                var times = wmi.Query<ProcessorTime>("SELECT Name, PercentProcessorTime FROM Win32_PerfFormattedData_PerfOS_Processor").ToList();
                var total = times.FirstOrDefault(t => t.IsTotal);
                // The overall value comes from the row flagged as total; without that row it is 0.
                server.CpuUsageOverall = new CpuUsage { Name = "Overall", Usage = total?.Percent ?? 0 };

                // The total row is left out, so the list holds only the individual cores.
                return times.Where(t => !t.IsTotal).Select(t => new CpuUsage { Name = t.Name, Usage = t.Percent }).ToList();
            }, ex => new List<CpuUsage> { new CpuUsage { Name = "Overall", Exception = ex } });

            // A single entry with an exception is the fallback of Run, so a failed query adds
            // nothing to the overall or core histories.
            if (server.CpuUsageCores.Count == 1 && server.CpuUsageCores[0].HasException)
            {
                return;
            }

            server.CpuUsageOverallLastHistory.Enqueue(new CpuUsageStatistic(server.CpuUsageOverall));
            foreach (var core in server.CpuUsageCores)
            {
                // Core histories are keyed by CPU plus the core name, for example CPU 0 for the
                // core named 0.
                History(server.CpuUsageCoresHistory, "CPU " + core.Name).Enqueue(new CpuUsageStatistic(core));
            }
        }

        private void CollectDisks()
        {
            var server = _windowsServer;
            // Only rows with DriveType 3 are read; the WMI value is cast to System.IO.DriveType as
            // it is.
            server.DisksUsage = Run(() => WmiHelper().Query<LogicalDisk>("SELECT DeviceID, DriveType, VolumeName, FileSystem, Size, FreeSpace FROM Win32_LogicalDisk WHERE DriveType = 3")
                    .Select(d => new DiskUsage { Name = d.Name, DriveType = (System.IO.DriveType)d.DriveType, VolumeLabel = d.VolumeLabel, DriveFormat = d.DriveFormat, TotalSize = d.TotalSize, TotalFreeSpace = d.TotalFreeSpace })
                    .ToList(),
                ex => new List<DiskUsage> { new DiskUsage { Name = "Disks", Exception = ex } });

            // Each disk has its own history keyed by its name; the error entry of a failed query
            // is skipped.
            foreach (var disk in server.DisksUsage.Where(d => !d.HasException))
            {
                History(server.DisksUsageLastHistory, disk.Name).Enqueue(new DiskUsageStatistic(disk));
            }
        }

        private void CollectNetwork(DateTime startTime)
        {
            var server = _windowsServer;
            server.NetworkUsage = Run(() =>
            {
                var wmi = WmiHelper();
                NetworkHelper.CreateNetworkQueryTasks(wmi, out var adapters, out var configurations, out var entities, out var interfaces);
                // The previous run's list is passed in, so the helper can compare the new readings
                // with it; after a failed run that list is the single error entry.
                return NetworkHelper.GetNetworkUsageWithPreviousState(wmi, new NetworkHelper.NetworkUsageContext
                {
                    NetworksTask = adapters,
                    NetworkAdapterConfigurationsTask = configurations,
                    NetworkPNPEntitiesTask = entities,
                    NetworkInterfacesTask = interfaces,
                    GroupConfig = _group,
                    StartTime = startTime,
                    DebugMode = DebugFlag.DebugMode,
                    PreviousNetworkUsage = server.NetworkUsage
                });
            }, ex => new List<NetworkUsage> { new NetworkUsage { Name = "Network usage", Exception = ex } });

            foreach (var network in server.NetworkUsage.Where(n => !n.HasException))
            {
                // A network without a name gets its history under the empty string, so unnamed
                // networks share one history.
                History(server.NetworksUsageLastHistory, network.Name ?? string.Empty).Enqueue(new NetworkUsageStatistic(network));
            }
        }

        /// <summary>
        /// The server pings the configured addresses (WMI Win32_PingStatus on that server); when
        /// the server is this machine the pings are sent from here.
        /// </summary>
        private void CollectPing(DateTime startTime)
        {
            var server = _windowsServer;
            // For a local address the pings are sent from this process on a thread-pool task;
            // otherwise the target server sends them through WMI with a where clause built from
            // the group's ping options.
            var pingsTask = PingHelper.IsLocalIpAddress(server.Address)
                ? Task.Run(() => PingFromThisMachine(_group))
                : Run(() => WmiHelper().QueryAsync<Ping>($"SELECT Address, ResponseTime, StatusCode, TimeToLive, PrimaryAddressResolutionStatus FROM Win32_PingStatus WHERE {PingHelper.PrepareWhereClause(_group)}"),
                    ex => Task.FromException<IEnumerable<Ping>>(ex));

            server.PingResponseTimes = PingHelper.GetPingRemote(pingsTask, _group, startTime);

            // Entries without an address are skipped because the address is the history key.
            foreach (var response in server.PingResponseTimes.Where(p => !p.HasException && p.Address != null))
            {
                History(server.PingResponseTimesHistory, response.Address).Enqueue(new PingResponseTimeStatistic(response));
            }
        }

        private static IEnumerable<Ping> PingFromThisMachine(GroupConfiguration group)
        {
            var results = new List<Ping>();

            // The addresses are compared case-insensitively, so an address configured twice is
            // pinged once; the pings are sent one after another, so three unreachable addresses
            // can take about 12 seconds.
            foreach (var address in group.PingOptions.Where(p => p.Enabled).Select(p => p.Address).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    using var ping = new System.Net.NetworkInformation.Ping();
                    var reply = ping.Send(address, PingTimeoutMs);
                    // The result is mapped to the WMI row shape: status 0 and the round-trip time
                    // on success, the IPStatus value and no response time otherwise, and a TTL of
                    // 0 when the reply has no options.
                    results.Add(new Ping
                    {
                        Address = address,
                        StatusCode = reply.Status == IPStatus.Success ? 0 : (int)reply.Status,
                        ResponseTime = reply.Status == IPStatus.Success ? reply.RoundtripTime : null,
                        TimeToLive = reply.Options?.Ttl ?? 0
                    });
                }
                catch (Exception ex) when (ex is PingException || ex is System.Net.Sockets.SocketException)
                {
                    // The name could not be resolved (11001: host not found).
                    results.Add(new Ping { Address = address, PrimaryAddressResolutionStatus = 11001 });
                }
            }

            return results;
        }

        private void CollectIIS(DateTime startTime)
        {
            var server = _windowsServer;
            // The IIS entry is replaced on every run, so the log details below are either from
            // this run or left empty.
            var iisTask = IisHelper.GetInternetInformationServiceAsync(server);
            server.IIS = new Models.Data.IIS { Name = "IIS" };
            IisHelper.GetApplicationPoolsAndsites(iisTask, server, startTime, out var appPools, out var webSites, out _);
            server.ApplicationPools = appPools;
            server.WebSites = webSites;

            // The log details are copied only when the task finished successfully and returned a
            // value; a faulted or unfinished task leaves them unset.
            if (iisTask.Status == TaskStatus.RanToCompletion && iisTask.Result != null)
            {
                server.IIS.LogDirectory = iisTask.Result.LogDirectory;
                server.IIS.LogTotalSizeBytes = iisTask.Result.LogTotalSizeBytes;
                server.IIS.LogFileCount = iisTask.Result.LogFileCount;
                server.IIS.LogError = iisTask.Result.LogError;
            }

            if (_group.IISOptions.Bindings?.Enabled == true)
            {
                // Certificates are indexed by thumbprint, case-insensitively and keeping the first
                // of duplicates; without collected certificates an empty dictionary is used and no
                // binding can find a certificate.
                var certificates = server.CertificatesUsages?.ValidCertificates?.Where(c => !string.IsNullOrEmpty(c.Thumbprint))
                    .GroupBy(c => c.Thumbprint, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase)
                    ?? new Dictionary<string, Certificate>();
                // On failure the bindings become an empty list instead of null, so the binding
                // converter still runs in Publish.
                server.IISBindings = Run(() => IISBindingHelper.BuildBindings(_group, certificates.Values.ToList(), IisHelper.GetIISCertificateBindings(_group, certificates)),
                    ex => new List<IISCertificateBinding>());
            }
        }

        #endregion

        #region Certificates

        /// <summary>
        /// Reads the enabled certificate stores of the server, evaluates each certificate and
        /// splits them into those monitored and those expired before the monitoring window.
        /// </summary>
        private void CollectCertificates()
        {
            var usage = _group.CertificateUsage;
            var server = _windowsServer;
            // A new pair of lists on every run, so certificates removed from a store disappear
            // from the next snapshot.
            var lists = new CertificatesUsageLists { ValidCertificates = new List<Certificate>(), ExpiredCertificates = new List<Certificate>() };

            if (usage.StoreLocationLocalMachine)
            {
                foreach (var storeName in MonitoredStores(usage))
                {
                    // A store that cannot be opened adds a store error and does not stop the other
                    // stores.
                    ReadStore(lists, StoreLocation.LocalMachine, storeName, null, () => SecurityValidationHelper.OpenRemoteCertificateStoreSafely(server.Address, storeName));
                }

                if (usage.WebHosting)
                {
                    // WebHosting is passed as a string, so the certificates and a possible error
                    // carry the store name as text and no StoreName value.
                    ReadStore(lists, StoreLocation.LocalMachine, "WebHosting", null, () => SecurityValidationHelper.OpenRemoteCertificateStoreSafely(server.Address, "WebHosting", StoreLocation.LocalMachine));
                }
            }

            if (usage.StoreLocationCurrentUser)
            {
                // The application id of the current user store is taken from the SourceManager
                // only once and then reused from the entry, so the application keeps its id across
                // runs.
                if (server.CertificateApplicationIds.Count == 0)
                {
                    server.CertificateApplicationIds.Add(_sourceManager.NextApplicationId());
                }

                var application = new Application { ApplicationId = server.CertificateApplicationIds[0], Name = $"{server.Name}\\{usage.CurrentUserDisplayName}", Description = server.Description };
                // The current user's display name is the error code when this store cannot be
                // opened.
                ReadStore(lists, StoreLocation.CurrentUser, StoreName.My, application, () => SecurityValidationHelper.OpenRemoteCurrentUserCertificateStoreSafely(server.Address, StoreName.My), usage.CurrentUserDisplayName);
            }

            // Iterates over a copy because certificates are moved out of the valid list inside the
            // loop.
            foreach (var certificate in lists.ValidCertificates.ToList())
            {
                certificate.EvaluationStatus = CertificateHelper.EvaluateCertificate(certificate, usage, out var logText);
                certificate.EvaluationLogText = logText;

                // Every certificate is evaluated first; only those expired more than
                // CertificateExpirationDateRange days ago are moved, for example with a range of
                // 30 one expired 40 days ago is moved, one expired 10 days ago stays among the
                // valid ones.
                if (certificate.HasExpired && (DateTime.Now - certificate.ValidToDateTime).TotalDays > usage.CertificateExpirationDateRange)
                {
                    lists.ValidCertificates.Remove(certificate);
                    lists.ExpiredCertificates.Add(certificate);
                }
            }

            // The lists replace the previous ones only at the end, so an exception above leaves
            // the certificates of the last run.
            server.CertificatesUsages = lists;
        }

        private static IEnumerable<StoreName> MonitoredStores(CertificateUsage usage)
        {
            // The stores are read in this fixed order, which is also the order of their
            // certificates in the valid list.
            if (usage.My) yield return StoreName.My;
            if (usage.Root) yield return StoreName.Root;
            if (usage.CertificateAuthority) yield return StoreName.CertificateAuthority;
            if (usage.AuthRoot) yield return StoreName.AuthRoot;
            if (usage.TrustedPeople) yield return StoreName.TrustedPeople;
            if (usage.TrustedPublisher) yield return StoreName.TrustedPublisher;
            if (usage.AddressBook) yield return StoreName.AddressBook;
            if (usage.Disallowed) yield return StoreName.Disallowed;
        }

        /// <summary>
        /// Overload for the stores that have a StoreName value: it passes the value on as the known
        /// store name, so the error and the certificates carry the enum.
        /// </summary>
        private void ReadStore(CertificatesUsageLists lists, StoreLocation location, StoreName storeName, Application application, Func<X509Store> open, string errorCode = null) =>
            ReadStore(lists, location, storeName.ToString(), application, open, errorCode, storeName);

        private void ReadStore(CertificatesUsageLists lists, StoreLocation location, string storeName, Application application, Func<X509Store> open, string errorCode = null, StoreName? knownStoreName = null)
        {
            // The open delegate returns null instead of throwing when the store cannot be opened,
            // and that null becomes a store error entry.
            var store = open();
            if (store == null)
            {
                // Without a known store name the enum field gets its default and the string field
                // keeps the real name.
                lists.CertificatesStoreErrors.Add(new CertificateStoreInfo
                {
                    StoreName = knownStoreName ?? default,
                    StoreNameString = storeName,
                    StoreLocation = location,
                    CertificateApplication = application,
                    Error = new Error { Code = errorCode ?? storeName, Title = "Certificate store", Message = $"Cannot open the certificate store '{storeName}' ({location}) on '{_windowsServer.Address}'." }
                });
                return;
            }

            try
            {
                foreach (var x509 in store.Certificates)
                {
                    lists.ValidCertificates.Add(CreateCertificate(x509, location, storeName, knownStoreName, application));
                }
            }
            finally
            {
                // The store is disposed in finally, so it is released even when building a
                // certificate throws.
                SecurityValidationHelper.SafeDisposeStore(store);
            }
        }

        private static Certificate CreateCertificate(X509Certificate2 x509, StoreLocation location, string storeName, StoreName? knownStoreName, Application application)
        {
            var chain = new X509Chain();
            // Revocation is not checked, so building the chain needs no revocation lists from the
            // network.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            var chainBuilt = chain.Build(x509);
            // Only the statuses other than NoError are kept, so their count is the number of chain
            // errors.
            var chainStatus = chain.ChainStatus.Where(s => s.Status != X509ChainStatusFlags.NoError).ToList();

            var enhancedKeyUsages = x509.Extensions.OfType<X509EnhancedKeyUsageExtension>().SelectMany(e => e.EnhancedKeyUsages.Cast<System.Security.Cryptography.Oid>()).ToList();
            var keyUsage = x509.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();

            // The chain object is kept on the certificate; the alternative names, wildcard
            // domains, bindings and duplicate thumbprints start as empty lists.
            return new Certificate
            {
                Application = application,
                Chain = chain,
                CertificateStoreLocation = location,
                CertificateStoreFolder = knownStoreName ?? default,
                CertificateStoreFolderString = knownStoreName.HasValue ? null : storeName,
                ValidFromDateTime = x509.NotBefore,
                ValidToDateTime = x509.NotAfter,
                FriendlyName = x509.FriendlyName,
                IssuerName = x509.IssuerName,
                IssuerSimpleName = x509.GetNameInfo(X509NameType.SimpleName, true),
                SubjectName = x509.SubjectName,
                SubjectSimpleName = x509.GetNameInfo(X509NameType.SimpleName, false),
                Thumbprint = x509.Thumbprint,
                Version = x509.Version,
                HasPrivateKey = x509.HasPrivateKey,
                SignatureAlgorithm = x509.SignatureAlgorithm.Value,
                SignatureAlgorithmFriendly = x509.SignatureAlgorithm.FriendlyName,
                PublicKeyAlgorithm = x509.PublicKey.Oid.FriendlyName,
                PublicKeyLength = x509.PublicKey.Key?.KeySize ?? 0,
                HasChainErrors = !chainBuilt && chainStatus.Count > 0,
                ChainErrorCount = chainStatus.Count,
                ChainErrors = chainStatus.Select(s => new ChainValidationError { ErrorType = s.Status.ToString(), ErrorMessage = s.StatusInformation }).ToList(),
                EnhancedKeyUsages = enhancedKeyUsages.Select(o => o.Value).ToList(),
                EnhancedKeyUsagesFriendly = enhancedKeyUsages.Select(o => o.FriendlyName ?? o.Value).ToList(),
                KeyUsage = keyUsage?.KeyUsages.ToString(),
                HasServerAuthEKU = enhancedKeyUsages.Any(o => o.Value == "1.3.6.1.5.5.7.3.1"),
                HasClientAuthEKU = enhancedKeyUsages.Any(o => o.Value == "1.3.6.1.5.5.7.3.2"),
                HasCodeSigningEKU = enhancedKeyUsages.Any(o => o.Value == "1.3.6.1.5.5.7.3.3"),
                SubjectAlternativeNames = new List<string>(),
                WildcardDomains = new List<string>(),
                IISBindings = new List<IISCertificateBinding>(),
                DuplicateThumbprints = new List<string>()
            };
        }

        #endregion

        #region Resources

        /// <summary>
        /// Turns the collected entry into the server's application and resources and stores them
        /// in the SourceManager. The server resource is Error when the server does not answer a
        /// ping, and every resource then says so.
        /// </summary>
        private void Publish()
        {
            // Uses the same group and entry for all converters, so the snapshot matches one
            // configuration.
            var group = _group;
            var server = _windowsServer;

            try
            {
                // A local server is never pinged; a remote one that does not answer sets the
                // general error, which every converter below receives.
                var generalError = !PingHelper.IsLocalIpAddress(server.Address) && !Answers(server.Address);
                var resources = new List<Resource> { CreateServerResource(group, server, generalError) };
                var applications = new List<Application> { server.Application };

                // A check whose data was never collected stays null and adds no resources; each
                // converter runs inside Add, so one failure drops only its resources.
                if (server.WindowsServices != null) Add(resources, () => WindowsServicesHelper.ConvertToResources(group, server, generalError));
                if (server.WindowsScheduledTasks != null) Add(resources, () => WindowsScheduledTaskHelper.ConvertToResources(group, server, generalError));
                if (server.EventLogs != null) Add(resources, () => EventLogHelper.ConvertToResources(group, server, generalError));
                if (server.MemoryUsage != null) Add(resources, () => MemoryHelper.ConvertToResources(group, server, generalError));
                // CPU resources need at least one core entry, and the overall and core resources
                // are added only for the limits that are enabled.
                if (server.CpuUsageCores?.Count > 0)
                {
                    if (group.CpuUsageLimitOverall?.Enabled == true) Add(resources, () => CpuHelper.ConvertOverallToResources(group, server, generalError));
                    if (group.CpuUsageLimitCores?.Enabled == true) Add(resources, () => CpuHelper.ConvertCoresToResources(group, server, generalError));
                }

                if (server.DisksUsage != null) Add(resources, () => DiskHelper.ConvertToResources(group, server, generalError));
                if (server.NetworkUsage != null) Add(resources, () => NetworkHelper.ConvertToResources(group, server, generalError));
                if (server.PingResponseTimes != null) Add(resources, () => PingHelper.ConvertToResources(group, server, generalError));
                if (server.CertificatesUsages?.ValidCertificates != null && group.CertificateUsage?.Enabled == true)
                {
                    Add(resources, () =>
                    {
                        // The certificate converter also returns applications, for example for the
                        // current user store, and they are added to the snapshot's applications.
                        var certificateResources = CertificateHelper.ConvertToResources(group, server, generalError, out var certificateApplications);
                        applications.AddRange(certificateApplications);
                        return certificateResources;
                    });
                }

                if (server.IIS != null) Add(resources, () => IisHelper.CreateIISResources(group, server, generalError));
                if (server.IISBindings != null) Add(resources, () => IISBindingHelper.ConvertToResources(group, server, generalError));
                if (server.PowerShellsUsages != null) Add(resources, () => PowerShellHelper.ConvertToResources(group, server, generalError));

                // The snapshot is keyed by name and address, the key by which the SourceManager
                // looks it up and removes it.
                _sourceManager.UpdateServerSnapshot(new ServerSourceSnapshot(new ServerSnapshotKey(server.Name, server.Address), applications, resources,
                    DateTime.UtcNow, _configurationRevision, group.PollingInterval, server.ApplicationId, server.CertificateApplicationIds));
            }
            catch (Exception ex)
            {
                // When building fails as a whole no snapshot is stored, so the SourceManager keeps
                // the previous one.
                LogError($"Cannot build the resources of Windows Server '{server.Name}' ({server.Address}).", ex);
            }
        }

        /// <summary>
        /// The server itself: Error when it does not answer, else its uptime against the group's
        /// uptime thresholds (Warning/Error when exceeded).
        /// </summary>
        private static Resource CreateServerResource(GroupConfiguration group, WindowsServerEntry server, bool generalError)
        {
            var resource = new Resource
            {
                ApplicationId = server.ApplicationId,
                CategoryId = WindowsServerCategories.WindowsServer,
                Name = server.Name,
                Description = server.Description,
                StatusCode = ResourceStatusCode.OK,
                LogText = $"Windows Server '{server.Name}' ({server.Address}) is monitored."
            };

            // Uptime is checked only once a boot time has been read; the error threshold is tested
            // first, so for an error of 30 days and a warning of 7, an uptime of 10 days gives
            // Warning and 40 days gives Error.
            if (server.LastBootUpTime > DateTime.MinValue)
            {
                var uptime = DateTime.UtcNow - server.LastBootUpTime;
                // A threshold that does not parse or is not above zero is skipped.
                if (TimeSpan.TryParse(group.UptimeErrorTimeSpan, out var error) && error > TimeSpan.Zero && uptime > error)
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = Constants.LogTextUptimeErrorThresholdExceeded;
                }
                else if (TimeSpan.TryParse(group.UptimeWarningTimeSpan, out var warning) && warning > TimeSpan.Zero && uptime > warning)
                {
                    resource.StatusCode = ResourceStatusCode.Warning;
                    resource.LogText = Constants.LogTextUptimeWarningThresholdExceeded;
                }
            }

            // Applied last, so a general error is set on the resource after the uptime result.
            PerformanceHelper.SetGeneralError(generalError, resource);
            return resource;
        }

        private void Add(List<Resource> resources, Func<IEnumerable<Resource>> convert)
        {
            try
            {
                // A converter that throws while being enumerated can leave the resources it
                // yielded so far in the list, since AddRange adds as it reads.
                resources.AddRange(convert());
            }
            catch (Exception ex)
            {
                LogError($"Cannot build resources for Windows Server '{_windowsServer.Name}'.", ex);
            }
        }

        #endregion

        /// <summary>
        /// A new WMI helper for the root\CimV2 namespace of the server, with the server's account,
        /// on every call.
        /// </summary>
        private WMIHelper WmiHelper() => WindowsServerHelper.CreateWmiHelper(@"root\CimV2", _windowsServer.Address, _windowsServer.GetAccount());

        private static bool Answers(string address)
        {
            try
            {
                using var ping = new System.Net.NetworkInformation.Ping();
                // Any status other than Success, a timeout included, counts as no answer; only
                // PingException is caught here.
                return ping.Send(address, PingTimeoutMs).Status == IPStatus.Success;
            }
            catch (PingException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the queue of a key on its first use, so a new disk, core, network or ping
        /// address gets its own history.
        /// </summary>
        private static FixedSizedQueue<IStatistic> History(Dictionary<string, FixedSizedQueue<IStatistic>> histories, string key)
        {
            if (!histories.TryGetValue(key, out var history))
            {
                history = new FixedSizedQueue<IStatistic>(HistorySize);
                histories.Add(key, history);
            }

            return history;
        }

        private T Run<T>(Func<T> call, Func<Exception, T> onError)
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                // The failure is logged as a warning with the server's name and address, and the
                // fallback built from the exception is returned instead of throwing.
                LogWarning($"Windows Server '{_windowsServer.Name}' ({_windowsServer.Address}): {ex.Message}", ex);
                return onError(ex);
            }
        }

        /// <summary>
        /// For checks that set the entry themselves: an exception is logged and dropped, so the
        /// fields keep what they held before the failing call.
        /// </summary>
        private void Try(System.Action call) => Run<object>(() => { call(); return null; }, _ => null);
    }
}
