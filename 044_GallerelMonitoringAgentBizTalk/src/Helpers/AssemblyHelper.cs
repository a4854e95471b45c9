/*
 * Checks that BizTalk assemblies and related files are the same on every server of a BizTalk
 * group, and turns the result into one health-check Resource. GetAllAssemblies reads the server
 * list (with retries) and the assembly rows from the management database. GetAssembliesFromDisk
 * then looks each row up over administrative UNC shares in the GAC, the installation folder and
 * the pipeline components folder, and can also add the host-instance config files and whole-folder
 * scans. Every lookup appends an AssemblyLocations entry to the assembly's LocationList, and
 * CheckAssemblyState and CheckVersions reduce those entries to one AssemblyStatus per assembly.
 * The finished list is cached under the key taken from SourceManager. GetResourceForAssemblies
 * maps the highest status, plus an optional cumulative-update comparison, to a ResourceStatusCode
 * and log text.
 */
using Newtonsoft.Json;

using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;

using Microsoft.BizTalk.ExplorerOM;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using Resource = Gallerel.Libraries.Contracts.DataContracts.Resource;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Helper for checking Assemblies (dlls, exe) on BizTalk Servers.
    /// </summary>
    internal class AssemblyHelper : BaseHelper
    {

        /// <summary>
        /// Holds the built assembly list under _assemblyCacheKey; it is also read for a server list
        /// stored under "bizTalkServers".
        /// </summary>
        private readonly Cache _cache;
        /// <summary>
        /// Supplies the cache key and the Connector used both for the database query and for the
        /// file-name exclude filter (IsAssemblyFiltered).
        /// </summary>
        private readonly SourceManager _sourceManager;
        private readonly ServerHelper _serverHelper;
        /// <summary>
        /// Serialises the rebuild in GetAllAssemblies so that two callers on this instance do not
        /// query and scan all servers at the same time.
        /// </summary>
        private readonly object assemblieslock = new object();
        private readonly string _assemblyCacheKey;

        /// <summary>
        /// settings must be an ExtendedServiceSettings: it is cast at once, and any other
        /// implementation throws InvalidCastException here.
        /// </summary>
        public AssemblyHelper(ref IServiceSettings settings, SourceManager sourceManager) : base(ref settings, nameof(HealthCheckHelper)) 
        {
            _settings = (ExtendedServiceSettings)settings;

            _sourceManager = sourceManager;

            // Gets the same settings reference, so both helpers read the same configuration.
            _serverHelper = new ServerHelper(ref settings);

            // The key is copied once, so later changes to the SourceManager's field are not seen
            // by this helper.
            _assemblyCacheKey = sourceManager._assemblyCacheKey;

            _cache = new Cache();
        }


        /// <summary>
        /// Perform health check of "artifact locations".
        /// </summary>
        /// <returns></returns>

        public List<Resource> DoHealthCheck()
        {
            // The list is empty when the assemblies check is disabled; otherwise it holds exactly
            // one Resource.
            var resources = new List<Resource>();

            if (_settings.HealthCheckConfiguration.Assemblies.Enabled) {

                resources.Add(GetResourceForAssemblies());

            }

            return resources;
        }

        /// <summary>
        /// Get Resource for Assemblies.
        /// </summary>
        /// <returns></returns>
        private Resource GetResourceForAssemblies()
        {
            // Stays empty on a clean OK, so LogText is an empty string unless a message or the
            // cumulative-update text is set below.
            var logResource = string.Empty;
            var statusCodeResource = ResourceStatusCode.OK;

            try {

                // May come from the cache; any exception it rethrows is caught below and reported
                // as Unavailable.
                var assemblyList = GetAllAssemblies();

                // Check for no Assemblies - 
                if (assemblyList != null && assemblyList.Count > 0)
                {
                    // Max picks the status with the largest underlying enum value, so the ranking
                    // of the cases rests on the numeric values of AssemblyStatus, not on the order
                    // of the cases below. Any status not named in the switch ends as OK.
                    switch (assemblyList.Max(x => x.Status))
                    {
                        case AssemblyStatus.DifferentLocations:
                            statusCodeResource = ResourceStatusCode.Warning;
                            logResource = "One or more BizTalk Assemblies are in different folders";
                            break;
                        case AssemblyStatus.NewerVersion:
                            statusCodeResource = ResourceStatusCode.Warning;
                            logResource = "One or more BizTalk Assemblies are in different versions on one or more nodes";
                            break;
                        case AssemblyStatus.Error:
                            statusCodeResource = ResourceStatusCode.Error;
                            logResource = "BizTalk Assemblies are missing on one or more nodes";
                            break;
                        default:
                            statusCodeResource = ResourceStatusCode.OK;
                            break;
                    }
                }
                else
                {
                    // An empty or null list is treated as a likely exclude-filter misconfiguration
                    // and is reported as a Warning rather than OK.
                    statusCodeResource = ResourceStatusCode.Warning;
                    logResource = "No assemblies found. This is probably a configuration error. Please verify the exclude filter(s) in the global configuration.";
                }

                if (this._settings.HealthCheckConfiguration.Assemblies.CheckCumulativeUpdates)
                {
                    var cumulativeInventory = this.GetCumulativeUpdateInventory();

                    if (cumulativeInventory != null && cumulativeInventory.Any())
                    {
                        // Counts servers whose cumulative update is not the latest; for example, 2
                        // mismatches out of 5 servers give "Cumulative update mismatch detected on
                        // 2 of 5 server(s).".
                        var mismatchCount = cumulativeInventory.Count(x => !x.IsLatestMatch);

                        if (mismatchCount > 0)
                        {
                            // A mismatch raises OK to Warning but never lowers an Error already
                            // found for the assemblies.
                            statusCodeResource = statusCodeResource == ResourceStatusCode.Error
                                ? statusCodeResource
                                : ResourceStatusCode.Warning;

                            var cumulativeLog = $"Cumulative update mismatch detected on {mismatchCount} of {cumulativeInventory.Count} server(s).";
                            // The new text is appended after a space, so the assembly message, if
                            // any, stays first.
                            logResource = string.IsNullOrWhiteSpace(logResource) ? cumulativeLog : $"{logResource} {cumulativeLog}";
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any failure, including one from the cumulative-update lookup, replaces the whole
                // result with Unavailable and discards the messages gathered so far.
                LogError("HealthCheck (Assemblies) Exception: ", ex);

                logResource = "There was a problem performing the assembly comparison. Please review the diagnostics file for additional information.";
                statusCodeResource = ResourceStatusCode.Unavailable;
            }

            // The shape is the same on every path; only StatusCode and LogText vary.
            return new Resource()
            {
                CategoryId = BizTalkCategories.HealthCheck,
                ApplicationId = int.MaxValue,
                Description = "Helps you ensure the BizTalk run-time environment is consistent across multiple processing nodes and the BizTalk management database.",
                Name = "Run-time configuration comparison",
                StatusCode = statusCodeResource,
                LogText = logResource
            };
        }

        /// <summary>
        /// Unlike GetAllAssemblies, this queries the database on every call, with no cache, retry
        /// loop or disk lookup, and keeps only the rows of the given application, sorted by Name. A
        /// local variable is needed because ServerHelper takes the settings by ref.
        /// </summary>
        public List<AssemblyDetail> GetAssembliesDetailsForApplication(int applicationId)
        {
            IServiceSettings settingsForServer = this._settings;
            var servers = new ServerHelper(ref settingsForServer).GetServersFromDatabase(true);

            var query = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectAllAssemblies.sql", System.Reflection.Assembly.GetAssembly(typeof(AssemblyHelper)));

            // Get all assemblies for this application.
            var assemblies = this._sourceManager.Connector.GetAssembliesFromBizTalkDB(query,servers)
                .Where(x => x.ApplicationId == applicationId).ToList();

            // string.CompareTo is culture-sensitive; a null Name throws here.
            assemblies.Sort((a, b) => a.Name.CompareTo(b.Name));

            var assemblyDetails = new List<AssemblyDetail>();

            // Convert to AssemblyDetail.
            assemblies.ForEach(x => assemblyDetails.Add(this.GetAssemblyDetails(x)));

            return assemblyDetails;

        }

        /// <summary>
        /// Only the type text is mapped: a row whose Type is exactly "Assembly" is reported as
        /// "System.BizTalk.BizTalkAssembly", and every other value as "Assembly".
        /// </summary>
        private AssemblyDetail GetAssemblyDetails(BizTalkAssembly bizTalkAssembly)
        {
            return new AssemblyDetail()
            {
                Name = bizTalkAssembly.FullName,
                Type = (bizTalkAssembly.Type == "Assembly") ? "System.BizTalk.BizTalkAssembly" : "Assembly",
                SourceLocation = string.Empty,
                DestinationLocation = string.Empty,
            };
        }

        /// <summary>
        /// Prime cumulative update metadata cache under a global lock.
        /// </summary>
        internal void PreloadCumulativeUpdateInventory()
        {
            // Does nothing unless both the assemblies check and the cumulative-update check are
            // enabled.
            if (!_settings.HealthCheckConfiguration.Assemblies.Enabled || !_settings.HealthCheckConfiguration.Assemblies.CheckCumulativeUpdates)
            {
                return;
            }

            // Failures are only logged as a warning, so a preload never stops its caller;
            // GetResourceForAssemblies requests the inventory again on its own.
            try
            {
                this.GetCumulativeUpdateInventory();
            }
            catch (Exception ex)
            {
                LogWarning("Preloading cumulative update inventory failed.", ex);
            }
        }

        /// <summary>
        /// The server list comes from the argument first, then from a List&lt;Server&gt; cached
        /// under "bizTalkServers", then from a fresh database read; a cached value of another type
        /// throws InvalidCastException. Only CheckCumulativeUpdates is tested here, not Enabled as
        /// in PreloadCumulativeUpdateInventory.
        /// </summary>
        internal List<ServerCumulativeUpdateInventory> GetCumulativeUpdateInventory(List<Server> servers = null)
        {
            if (!_settings.HealthCheckConfiguration.Assemblies.CheckCumulativeUpdates)
            {
                return new List<ServerCumulativeUpdateInventory>();
            }

            servers = servers ??
                      (List<Server>)_cache.Get("bizTalkServers") ??
                      _serverHelper.GetServersFromDatabase(true);

            return _serverHelper.GetCumulativeUpdatesForServers(servers, true);
        }

        /// <summary>
        /// Compare BizTalk Assemblies across Nodes in the BizTalk Platform.
        /// </summary>
        /// <returns></returns>
        public List<BizTalkAssembly> GetAllAssemblies()
        {
            LogDebug($"GetAssemblyDetails() - Checking if assemblies are in the cache.");

            // When the cached list is present it is returned without touching the database or the
            // servers.
            var assemblies = (List<BizTalkAssembly>)_cache.Get(_assemblyCacheKey);

            if (assemblies == null)
            {
                // Only the rebuild runs under the lock; the cache read above runs without it.
                lock (assemblieslock)
                {
                    try
                    {
                        List<Server> servers = null;
                        // counter is incremented before each attempt, so attempts run with counter
                        // 2 to 6: five database reads in all. A sleep of 5000 * counter ms follows
                        // only the attempts with counter 2, 3 and 4 (10 s, 15 s, 20 s). The last
                        // two attempts therefore run back to back, and the longest total wait is
                        // 45 s.
                        var counter = 1;
                        var maxRetries = 5;

                        while (counter <= maxRetries)
                        {
                            counter++;

                            servers = _serverHelper.GetServersFromDatabase(false);

                            // True when every server reports OK, and also for an empty list,
                            // because All is true on no elements.
                            var configurationOrMgmtDatabaseError = servers.All(x => x.Status == ResourceStatusCode.OK);

                            if (configurationOrMgmtDatabaseError)
                            {
                                break; // End if we have a valid response.
                            }

                            if (counter < maxRetries)
                            {
                                System.Threading.Thread.Sleep(5000 * counter);
                            }
                        }

                        // After five attempts the last list is kept even if some servers are not
                        // OK; the checks below skip those servers or record them as unavailable.
                        // Only a null list stops the build.
                        if (servers == null)
                        {
                            throw new InvalidOperationException("Failed to retrieve the list of BizTalk Servers to include in the Monitoring");
                        }

                        // The query text is an embedded resource of this assembly;
                        // GetAssembliesDetailsForApplication uses the same one.
                        var query = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectAllAssemblies.sql", System.Reflection.Assembly.GetAssembly(typeof(AssemblyHelper)));

                        var dbAssemblies = _sourceManager.Connector.GetAssembliesFromBizTalkDB(query, servers);

                        assemblies = GetAssembliesFromDisk(dbAssemblies, servers);

                        // The log line below states the lifetime 3000d in seconds. Nothing is
                        // cached when an exception escapes, so the next call rebuilds the list.
                        _cache.Add(_assemblyCacheKey, assemblies, CachePriority.Default, 3000d);

                        LogDebug($"GetAssemblyDetails() - Assemblies are now in the cache for 3000 seconds.");
                    }
                    catch (Exception ex)
                    {
                        LogError("Failed to return assemblies", ex);

                        // Rethrown after logging; GetResourceForAssemblies turns it into an
                        // Unavailable status.
                        throw;
                    }

                }
            }

            return assemblies;
        }

        /// <summary>
        /// Retrieve information about assembles disk.
        /// </summary>
        /// <param name="assemblies"></param>
        /// <param name="servers"></param>
        /// <returns></returns>
        public List<BizTalkAssembly> GetAssembliesFromDisk(List<BizTalkAssembly> assemblies, List<Server> servers)
        {


            // Runs before the config and folder entries are appended, so CheckAssembly looks up
            // only the database rows in the GAC and the folders.
            this.CheckAssembliesOnServers(assemblies, servers);

            // One hash dictionary per build is shared by the three scans, so a path that is
            // compared several times is read and hashed only once.
            var assemblyHashes = new Dictionary<string, byte[]>();

            this.AddConfigurationBasedAssemblies(assemblies, servers, assemblyHashes);

            // Statuses are computed only after all locations are in place, because both checks
            // need the complete LocationList.
            UpdateAssemblyStatuses(assemblies);
            this.LogAssembliesIfDebugEnabled(assemblies);

            return assemblies;
        }

        /// <summary>
        /// Outer loop over servers, inner loop over assemblies sorted by Name. The sort fixes only
        /// the order of lookups and of the appended locations; it does not reorder the list itself.
        /// </summary>
        private void CheckAssembliesOnServers(List<BizTalkAssembly> assemblies, List<Server> servers)
        {
            foreach (var server in servers)
            {
                foreach (var assembly in assemblies.OrderBy(a => a.Name))
                {
                    CheckAssembly(server, assembly);
                }
            }
        }

        /// <summary>
        /// Each enabled source appends its own entries to the same list, in this order:
        /// host-instance config files, pipeline components folder, installation folder.
        /// </summary>
        private void AddConfigurationBasedAssemblies(List<BizTalkAssembly> assemblies, List<Server> servers, Dictionary<string, byte[]> assemblyHashes)
        {
            if (_settings.HealthCheckConfiguration.Assemblies.CheckBizTalkConfiguration)
            {
                var files = GetBizTalkConfiguration(servers, assemblyHashes);
                assemblies.AddRange(files);
            }

            if (_settings.HealthCheckConfiguration.Assemblies.CheckPipelineFolder)
            {
                var files = GetBizTalkPipelineComponentFolder(servers, assemblyHashes);
                assemblies.AddRange(files);
            }

            if (_settings.HealthCheckConfiguration.Assemblies.CheckInstallationFolder)
            {
                var files = GetBizTalkInstallationFolder(servers, assemblyHashes);
                assemblies.AddRange(files);
            }
        }

        /// <summary>
        /// Rows with a negative ApplicationId, such as the config-file entries created with -1,
        /// keep the Status set while scanning.
        /// </summary>
        private static void UpdateAssemblyStatuses(List<BizTalkAssembly> assemblies)
        {
            assemblies.ForEach(x =>
            {
                if (x.ApplicationId >= 0)
                {
                    x.Status = DetermineAssemblyStatus(x);
                }
            });
        }

        /// <summary>
        /// CheckAssemblyState must run first because it sets AssemblyLocations. Both checks passing
        /// gives OK and both failing gives Error. Only the location check failing gives
        /// DifferentLocations, and only the version check failing gives NewerVersion. The caller
        /// assigns this value over any Status that CheckVersions set.
        /// </summary>
        private static AssemblyStatus DetermineAssemblyStatus(BizTalkAssembly assembly)
        {
            var assemblyStateUpdated = CheckAssemblyState(assembly);
            var versionUpdated = CheckVersions(assembly);

            if (assemblyStateUpdated && versionUpdated)
            {
                return AssemblyStatus.OK;
            }
            else if (!assemblyStateUpdated && !versionUpdated)
            {
                return AssemblyStatus.Error;
            }
            else if (!assemblyStateUpdated)
            {
                return AssemblyStatus.DifferentLocations;
            }
            else if (!versionUpdated)
            {
                return AssemblyStatus.NewerVersion;
            }
            else
            {
                return AssemblyStatus.OK;
            }
        }

        /// <summary>
        /// Serialises the whole list, every location included, so the output grows with the number
        /// of assemblies times servers.
        /// </summary>
        private void LogAssembliesIfDebugEnabled(List<BizTalkAssembly> assemblies)
        {
            if (_settings.EnableDebugOutput)
            {
                var json = JsonConvert.SerializeObject(assemblies);
                LogDebug($"GetAssembliesFromFiles() - Assembly information: {json}");
                LogDebug($"GetAssembliesFromFiles() - Done.");
            }
        }

        /// <summary>
        /// Gets the Assembly List from a BizTalk Installation folder.
        /// </summary>
        /// <param name="path">The physical path of the installation.</param>
        /// <returns></returns>
        private static List<FileInfo> GetInstallationFolderFiles(string path)
        {
            // Takes top-level .dll and .exe files only, dlls first. A null, empty or missing path
            // gives an empty list, because Directory.Exists is false for it.
            var installationFolderFiles = new List<FileInfo>();

            if (Directory.Exists(path))
            {
                string[] files = null;

                // List all assemblies.
                var dlls = Directory.GetFiles(path, "*.dll");
                var exes = Directory.GetFiles(path, "*.exe");

                // Merge into a single list.
                files = dlls.Concat(exes).ToArray();

                if (files.Length > 0)
                {
                    installationFolderFiles = files.Select(file => new FileInfo(file)).ToList();
                }
            }

            return installationFolderFiles;
        }

        /// <summary>
        /// Derives the expected placement from the location entries, then requires every entry to
        /// match it. The five tests run in this fixed order, the first pattern found on any entry
        /// wins, and NotFound is kept if none matches. Because the final check needs each entry's
        /// AssemblyState to equal that value exactly, entries of two different kinds can never all
        /// match. One InGac entry together with one InBizTalkInstFolder entry therefore gives
        /// false.
        /// </summary>
        private static bool CheckAssemblyState(BizTalkAssembly assembly)
        {
            AssemblyLocationTypes assemblyLocations = AssemblyLocationTypes.NotFound;


            if (assembly.LocationList.Exists(y =>
                        y.AssemblyState.HasFlag(AssemblyLocationTypes.InGac) &&
                        y.AssemblyState.HasFlag(AssemblyLocationTypes.InBizTalkInstFolder) &&
                        !y.AssemblyState.HasFlag(AssemblyLocationTypes.InBizTalkPipelineComponentFolder)
                        ))
            {
                assemblyLocations = AssemblyLocationTypes.InGac |
                    AssemblyLocationTypes.InBizTalkInstFolder;
            }
            else if (assembly.LocationList.Exists(y =>
                        y.AssemblyState.HasFlag(AssemblyLocationTypes.InGac) &&
                        !y.AssemblyState.HasFlag(AssemblyLocationTypes.InBizTalkInstFolder) &&
                        y.AssemblyState.HasFlag(AssemblyLocationTypes.InBizTalkPipelineComponentFolder)
                        ))
            {
                assemblyLocations = AssemblyLocationTypes.InGac
                                    | AssemblyLocationTypes.InBizTalkPipelineComponentFolder;
            }
            else if (assembly.LocationList.Exists(y =>
                        !y.AssemblyState.HasFlag(AssemblyLocationTypes.InGac) &&
                        !y.AssemblyState.HasFlag(AssemblyLocationTypes.InBizTalkInstFolder) &&
                        y.AssemblyState.HasFlag(AssemblyLocationTypes.InBizTalkPipelineComponentFolder)
                        ))
            {
                assemblyLocations = AssemblyLocationTypes.InBizTalkPipelineComponentFolder;
            }
            else if (assembly.LocationList.Exists(y =>
                       !y.AssemblyState.HasFlag(AssemblyLocationTypes.InGac) &&
                       y.AssemblyState.HasFlag(AssemblyLocationTypes.InBizTalkInstFolder) &&
                       !y.AssemblyState.HasFlag(AssemblyLocationTypes.InBizTalkPipelineComponentFolder)
                       ))
            {
                assemblyLocations = AssemblyLocationTypes.InBizTalkInstFolder;
            }
            else if (assembly.LocationList.Exists(y =>
                       y.AssemblyState.HasFlag(AssemblyLocationTypes.InGac) &&
                       !y.AssemblyState.HasFlag(AssemblyLocationTypes.InBizTalkInstFolder) &&
                       !y.AssemblyState.HasFlag(AssemblyLocationTypes.InBizTalkPipelineComponentFolder)
                       ))
            {
                assemblyLocations = AssemblyLocationTypes.InGac;
            }

            // Written even when the check fails. This replaces the value that CheckAssembly used
            // to choose where to look.
            assembly.AssemblyLocations = assemblyLocations;

            // Corner-case - Not Found in any Location.
            if (assembly.LocationList?.Count == 0)
            {
                return false;
            }

            return assembly.LocationList.All(l => (l.AssemblyState == assembly.AssemblyLocations));
        }

        /// <summary>
        /// Looks only at "Product Version" entries, which come from the GAC and folder lookups.
        /// Config-file and folder-scan entries use "Last Modified UTC" and are ignored here.
        /// </summary>
        private static bool CheckVersions(BizTalkAssembly assembly)
        {
            bool fileversionsMatch = false;

            var versionList = assembly.LocationList.Where(x => x.VersionType == "Product Version").ToList();

            // Expects exactly one product-version entry per server. Servers skipped as unavailable
            // add none, so the count falls short. An assembly found both in the GAC and in the
            // installation folder on each of two servers gives four entries against two. Both
            // cases fail here.
            if (versionList.Count != assembly.Servers.Count)
            {
                assembly.Status = AssemblyStatus.Error;
                return false;
            }

            // Corner-case. Assemblies not found in the GAC have version N/A.
            if (assembly.LocationList.Any(l => (l.Version == "N/A")))
            {
                // One such entry fails the check even if all other servers agree.
                assembly.Status = AssemblyStatus.Error;
                return false;
            }

            // Avoid blob files (or other files without version)
            if (!versionList.Exists(x => string.IsNullOrEmpty(x.Version)))
            {
                if (versionList != null && versionList.Any())
                {
                    string firstFileVersion = versionList[0].Version;

                    fileversionsMatch = versionList.TrueForAll(f => (f.Version == firstFileVersion));

                    if (!fileversionsMatch)
                    {
                        // Find locations with higher version
                        var maxVersion = versionList.OrderByDescending(x => System.Version.TryParse(x.Version, out var v) ? v : new System.Version()).First().Version;
                        var higherVersions = assembly.LocationList.Where(x => x.Version == maxVersion);

                        if (higherVersions != null)
                        {
                            higherVersions.ToList().ForEach(x => x.IsNewer = true);
                            assembly.HigherVersionFound = true;
                        }
                    }
                }
            }
            else
            {
                // Returning true here lets DetermineAssemblyStatus decide from the location check
                // alone, while the copied LogText records the missing version.
                fileversionsMatch = true;
                assembly.Status = AssemblyStatus.Error;
                assembly.LogText = assembly.LocationList.First(x => string.IsNullOrEmpty(x.Version)).LogText;
            }

            return fileversionsMatch;
        }


        /// <summary>
        /// Gets the list of BizTalk Assemblies referenced by the bts*.exe.config.
        /// </summary>
        /// <param name="servers"></param>
        /// <returns></returns>
        private List<BizTalkAssembly> GetBizTalkConfiguration(List<Server> servers, Dictionary<string, byte[]> assemblyHashes)
        {

            return new List<string>
            {
                "BTSNTSvc.exe.config", // The BizTalk 2006 (and R2) Host Instance NT Service.
                "BTSNTSvc64.exe.config", // The 64 bit Host Instance NT Service.
            }
            .Where(file => !_sourceManager.Connector.IsAssemblyFiltered(file))
            .Select(file =>
            {
                var assembly = CreateConfigFileAssembly(file, servers);
                ProcessConfigFileForAllServers(assembly, file, servers, assemblyHashes);

                return assembly;
            })
            .ToList();

        }

        /// <summary>
        /// ApplicationId -1 keeps these entries out of UpdateAssemblyStatuses. Status starts as OK
        /// and only the per-server steps change it.
        /// </summary>
        private BizTalkAssembly CreateConfigFileAssembly(string file, List<Server> servers)
        {
            return new BizTalkAssembly(servers)
            {
                ApplicationId = -1,
                Name = file,
                Status = AssemblyStatus.OK,
                AssemblyLocations = AssemblyLocationTypes.InBizTalkInstFolder,
                FullName = file
            };
        }

        /// <summary>
        /// updated is shared across servers, so only the first server where the file is found sets
        /// the assembly's dates and size. On server BTS01 with BTInstPath "C:\BizTalk\", the path
        /// is "\\BTS01\C$\BizTalk\BTSNTSvc.exe.config"; an empty BTInstPath gives
        /// "\\BTS01\BTSNTSvc.exe.config".
        /// </summary>
        private void ProcessConfigFileForAllServers(BizTalkAssembly assembly, string file, List<Server> servers, Dictionary<string, byte[]> assemblyHashes)
        {
            bool updated = false;

            foreach (var server in servers)
            {
                var relativePath = string.IsNullOrEmpty(server.BTInstPath) ? string.Empty : server.BTInstPath?.Replace(":", "$");
                var fullpath = Path.Combine(Path.Combine(@"\\" + server.Name + @"\", relativePath), file);

                try
                {
                    ProcessConfigFileForServer(assembly, server, fullpath, assemblyHashes, ref updated);
                }
                catch (Exception ex)
                {
                    // A failure on one server records an error entry and sets Error, but the loop
                    // goes on with the other servers.
                    HandleConfigFileException(assembly, server, fullpath, ex);
                }
            }
        }

        /// <summary>
        /// Unavailable servers and missing files each get a placeholder entry and Error; only a
        /// reachable, existing file goes on to be compared.
        /// </summary>
        private void ProcessConfigFileForServer(BizTalkAssembly assembly, Server server, string fullpath, Dictionary<string, byte[]> assemblyHashes, ref bool updated)
        {
            if (server.Status != ResourceStatusCode.OK)
            {
                AddUnavailableServerLocation(assembly, server, fullpath);
                return;
            }

            if (!File.Exists(fullpath))
            {
                AddMissingFileLocation(assembly, server, fullpath);
                return;
            }

            ProcessFoundConfigFile(assembly, server, fullpath, assemblyHashes, ref updated);
        }

        private void ProcessFoundConfigFile(BizTalkAssembly assembly, Server server, string fullpath, Dictionary<string, byte[]> assemblyHashes, ref bool updated)
        {
            var fi = new FileInfo(fullpath);

            // Dates and size come from the first server where the file exists.
            if (!updated)
            {
                assembly.DateModified = fi.LastWriteTimeUtc;
                assembly.DateModifiedUTC = fi.LastWriteTimeUtc;
                assembly.Size = fi.Length;

                updated = true;
            }

            var location = CreateConfigFileLocation(server, fullpath, fi);
            // The entry is added before the comparison, so it is also compared with itself. That
            // pair has equal size and hash and never counts as a difference.
            assembly.LocationList.Add(location);
            CheckForAssemblyVersionDifferences(assembly, location, assemblyHashes);

            // Set after the comparison, which does not read it.
            location.AssemblyState = AssemblyLocationTypes.InBizTalkInstFolder;
        }

        /// <summary>
        /// The version is the last-write time as text in the current culture. These entries are
        /// therefore never counted by CheckVersions, which looks only at "Product Version".
        /// </summary>
        private AssemblyLocations CreateConfigFileLocation(Server server, string fullpath, FileInfo fi)
        {
            return new AssemblyLocations()
            {
                Server = server,
                ServerName = server.Name,
                Path = fullpath,
                Version = fi.LastWriteTimeUtc.ToString(),
                VersionType = "Last Modified UTC",
                Size = fi.Length,
                DateModified = fi.LastWriteTime,
                DateModifiedUTC = fi.LastWriteTimeUtc
            };
        }

        /// <summary>
        /// Compares the new entry with every entry so far whose server is OK. Any difference in
        /// size or content marks the whole assembly NewerVersion and HigherVersionFound, whichever
        /// copy is actually later. Any() stops at the first difference, so hashes are computed only
        /// until one is found.
        /// </summary>
        private static void CheckForAssemblyVersionDifferences(BizTalkAssembly assembly, AssemblyLocations location, Dictionary<string, byte[]> assemblyHashes)
        {
            var differentVersions = assembly.LocationList
                .Where(y => y.Server.Status == ResourceStatusCode.OK)
                .Where(x => IsDifferentVersion(x, location, assemblyHashes));

            if (differentVersions != null && differentVersions.Any())
            {
                assembly.HigherVersionFound = true;
                assembly.Status = AssemblyStatus.NewerVersion;
            }
        }

        /// <summary>
        /// Size is compared first, so files of different length are never hashed; equal sizes fall
        /// back to comparing SHA-512 hashes of the contents.
        /// </summary>
        private static bool IsDifferentVersion(AssemblyLocations existingLocation, AssemblyLocations newLocation, Dictionary<string, byte[]> assemblyHashes)
        {
            if (existingLocation.Size != newLocation.Size)
            {
                return true;
            }

            var newFileHash = CalculateHash(newLocation.Path, assemblyHashes);
            var existingFileHash = CalculateHash(existingLocation.Path, assemblyHashes);

            if (!newFileHash.SequenceEqual(existingFileHash))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For a missing file, the entry gets Size 0 and an empty version, and the assembly is set
        /// to NotFound and Error.
        /// </summary>
        private void AddMissingFileLocation(BizTalkAssembly assembly, Server server, string fullpath)
        {
            assembly.LocationList.Add(new AssemblyLocations()
            {
                Server = server,
                ServerName = server.Name,
                Path = fullpath,
                LogText = "Could not find configuration file.",
                Version = string.Empty,
                VersionType = "Last Modified UTC",
                Size = 0,
            });

            assembly.AssemblyState = AssemblyLocationTypes.NotFound;
            assembly.Status = AssemblyStatus.Error;
        }

        /// <summary>
        /// No file access is tried for a server that is not OK; its entry still carries
        /// InBizTalkInstFolder.
        /// </summary>
        private void AddUnavailableServerLocation(BizTalkAssembly assembly, Server server, string fullpath)
        {
            assembly.LocationList.Add(new AssemblyLocations()
            {
                Server = server,
                ServerName = server.Name,
                Path = fullpath,
                LogText = "Server " + server.Name + " unavailable.",
                Version = string.Empty,
                VersionType = "Last Modified UTC",
                Size = 0,
                AssemblyState = AssemblyLocationTypes.InBizTalkInstFolder
            });

            assembly.AssemblyState = AssemblyLocationTypes.NotFound;
            assembly.Status = AssemblyStatus.Error;
        }

        /// <summary>
        /// The exception message is kept in LogText, and Size is left at its default.
        /// </summary>
        private void HandleConfigFileException(BizTalkAssembly assembly, Server server, string fullpath, Exception ex)
        {
            assembly.LocationList.Add(new AssemblyLocations()
            {
                Server = server,
                ServerName = server.Name,
                Path = fullpath,
                LogText = "Failed to access config file: '" + assembly.Name + "'. " + ex.Message,
                Version = string.Empty,
                VersionType = "Last Modified UTC",
                AssemblyState = AssemblyLocationTypes.InBizTalkInstFolder
            });

            assembly.AssemblyState = AssemblyLocationTypes.NotFound;
            assembly.Status = AssemblyStatus.Error;
        }

        /// <summary>
        /// Memoises by exact path string, so two spellings of the same file are hashed twice. A
        /// missing or unreadable file throws. In the folder scans nothing catches that before
        /// GetAllAssemblies, so it fails the whole check.
        /// </summary>
        private static byte[] CalculateHash(string fullpath, Dictionary<string, byte[]> hashes)
        {
            byte[] fileHash;

            if (hashes.ContainsKey(fullpath))
            {
                fileHash = hashes[fullpath];
            }
            else
            {
                using (var sha512CryptoServiceProvider = new SHA512CryptoServiceProvider())
                {
                    using (var stream = File.OpenRead(fullpath))
                    {
                        fileHash = sha512CryptoServiceProvider.ComputeHash(stream);
                        hashes.Add(fullpath, fileHash);
                    }
                }
            }
            return fileHash;
        }

        /// <summary>
        /// Gets the list of BizTalk Assemblies in the BizTalk PipeLineComponents Folder.
        /// </summary>
        /// <param name="servers"></param>
        /// <returns></returns>
        private List<BizTalkAssembly> GetBizTalkPipelineComponentFolder(List<Server> servers, Dictionary<string, byte[]> assemblyHashes)
        {
            var pipelineComponents = new List<BizTalkAssembly>();

            foreach (var server in servers)
            {
                ProcessServerPipelineComponents(server, pipelineComponents, assemblyHashes, servers);
            }

            MarkMissingAssembliesAsError(pipelineComponents);

            return pipelineComponents;
        }

        private void ProcessServerPipelineComponents(Server server, List<BizTalkAssembly> pipelineComponents, Dictionary<string, byte[]> assemblyHashes, List<Server> servers)
        {
            if (server.Status != ResourceStatusCode.OK)
            {
                return;
            }

            // An empty pipeline path passes through unchanged and yields no files. Otherwise the
            // local path becomes an administrative share: "D:\Pipeline" on BTS01 becomes
            // "\\BTS01\D$\Pipeline".
            var path = string.IsNullOrEmpty(server.BTPipelineComponentsPath) ? server.BTPipelineComponentsPath : Path.Combine(@"\\" + server.Name + @"\", server.BTPipelineComponentsPath.Replace(":", "$"));
            var files = GetPipelineComponentFilesList(path);

            if (files.Count == 0)
            {
                return;
            }

            // Sorting by full path creates the entries in a repeatable order.
            foreach (var file in files.OrderBy(f => f.FullName))
            {
                ProcessPipelineComponentFile(file, server, path, pipelineComponents, assemblyHashes, servers);
            }
        }

        private void ProcessPipelineComponentFile(FileInfo file, Server server, string path, List<BizTalkAssembly> pipelineComponents, Dictionary<string, byte[]> assemblyHashes, List<Server> servers)
        {
            if (_sourceManager.Connector.IsAssemblyFiltered(file.Name))
            {
                return;
            }

            var assembly = GetOrCreateAssembly(file, ApplicationIndexes.PipelineComponentFolder, pipelineComponents, servers);
            // file.FullName is already a rooted UNC path, so Path.Combine returns it unchanged and
            // path has no effect.
            var fullpath = Path.Combine(path, file.FullName);
            var location = CreateFileLocation(file, server, fullpath);
            assembly.LocationList.Add(location);
            CheckForAssemblyVersionDifferences(assembly, location, assemblyHashes);
        }

        /// <summary>
        /// Matches FullName against the file name with extension using case-sensitive ==, so
        /// "A.dll" on one server and "a.DLL" on another become two entries. The first server to
        /// show a file sets the entry's size and dates.
        /// </summary>
        private static BizTalkAssembly GetOrCreateAssembly(FileInfo file, int applicationIndex, List<BizTalkAssembly> assemblies, List<Server> servers)
        {
            var assembly = assemblies.FirstOrDefault(p => p.FullName == file.Name);
            if (assembly == null)
            {
                assembly = CreateAssemblyFromFile(file, applicationIndex, servers);
                assemblies.Add(assembly);
            }
            return assembly;
        }

        private AssemblyLocations CreateFileLocation(FileInfo file, Server server, string fullpath)
        {
            return new AssemblyLocations()
            {
                Server = server,
                ServerName = server.Name,
                Path = fullpath,
                Version = file.LastWriteTimeUtc.ToString(),
                VersionType = "Last Modified UTC",
                Size = file.Length,
                DateModified = file.LastWriteTime,
                DateModifiedUTC = file.LastWriteTimeUtc
            };
        }

        /// <summary>
        /// Unavailable servers are skipped by the scan, so they also count as missing here.
        /// </summary>
        private static void MarkMissingAssembliesAsError(List<BizTalkAssembly> assemblies)
        {
            foreach (var assembly in assemblies)
            {
                if (assembly.Servers != null && assembly.LocationList != null && (assembly.Servers.Count != assembly.LocationList.Count))
                {
                    assembly.Status = AssemblyStatus.Error;
                }
            }
        }

        /// <summary>
        /// Gets the list of BizTalk Assemblies in the BT Installation folder.
        /// </summary>
        /// <param name="servers"></param>
        /// <returns></returns>
        private List<BizTalkAssembly> GetBizTalkInstallationFolder(List<Server> servers, Dictionary<string, byte[]> assemblyHashes)
        {
            var installationFolderFiles = new List<BizTalkAssembly>();

            foreach (var server in servers)
            {
                ProcessServerInstallationFolder(server, installationFolderFiles, assemblyHashes, servers);
            }

            return installationFolderFiles;
        }

        private void ProcessServerInstallationFolder(Server server, List<BizTalkAssembly> installationFolderFiles, Dictionary<string, byte[]> assemblyHashes, List<Server> servers)
        {
            if (server.Status != ResourceStatusCode.OK)
            {
                return;
            }

            // An empty BTInstPath passes through unchanged and yields no files, because
            // GetInstallationFolderFiles finds no such directory.
            var path = string.IsNullOrEmpty(server.BTInstPath) ? server.BTInstPath : Path.Combine(@"\\" + server.Name + @"\", server.BTInstPath.Replace(":", "$"));
            var files = GetInstallationFolderFiles(path);

            if (files.Count == 0)
            {
                return;
            }

            foreach (var file in files)
            {
                ProcessInstallationFolderFile(file, server, path, installationFolderFiles, assemblyHashes, servers);
            }
        }

        private void ProcessInstallationFolderFile(FileInfo file, Server server, string path, List<BizTalkAssembly> installationFolderFiles, Dictionary<string, byte[]> assemblyHashes, List<Server> servers)
        {
            if (_sourceManager.Connector.IsAssemblyFiltered(file.Name))
            {
                return;
            }

            var assembly = GetOrCreateAssembly(file, ApplicationIndexes.InstallationFolderFiles, installationFolderFiles, servers);
            var fullpath = Path.Combine(path, file.FullName);
            var location = CreateFileLocation(file, server, fullpath);
            assembly.LocationList.Add(location);
            CheckForAssemblyVersionDifferences(assembly, location, assemblyHashes);
        }

        /// <summary>
        /// InstallationFolderFiles selects InBizTalkInstFolder, and every other index gives
        /// InBizTalkPipelineComponentFolder. Type is PipelineComponent in both cases.
        /// </summary>
        private static BizTalkAssembly CreateAssemblyFromFile(FileInfo file, int applicationId, List<Server> servers)
        {
            var assemblyLocation = AssemblyLocationTypes.InBizTalkPipelineComponentFolder;
            if (applicationId == ApplicationIndexes.InstallationFolderFiles)
            {
                assemblyLocation = AssemblyLocationTypes.InBizTalkInstFolder;
            }

            return new BizTalkAssembly(servers)
            {
                ApplicationId = applicationId,
                Name = FileHelper.GetFileNameWithoutExtension(file),
                Status = AssemblyStatus.OK,
                AssemblyLocations = assemblyLocation,
                FullName = file.Name,
                Type = AssemblyType.PipelineComponent,
                Size = file.Length,
                DateModified = file.LastWriteTime,
                DateModifiedUTC = file.LastWriteTimeUtc
            };
        }

        /// <summary>
        /// Takes top-level files only, keeping a file if its lower-cased name ends in .dll, .xsl or
        /// .xslt.
        /// </summary>
        private static List<FileInfo> GetPipelineComponentFilesList(string path)
        {
            var pipelineComponentsFiles = new List<FileInfo>();

            if (Directory.Exists(path))
            {
                string[] files = null;

                files = Directory.GetFiles(path);

                if (files.Length > 0)
                {
                    pipelineComponentsFiles = files.Where(s => s.ToLower().EndsWith(".dll") || s.ToLower().EndsWith(".xsl") || s.ToLower().EndsWith(".xslt")).Select(file => new FileInfo(file)).ToList();
                }
            }

            return pipelineComponentsFiles;
        }

        /// <summary>
        /// A server that is not OK gets no entry here, which later makes the per-server count in
        /// CheckVersions fall short.
        /// </summary>
        private void CheckAssembly(Server server, BizTalkAssembly assembly)
        {
            if (server.Status != ResourceStatusCode.OK)
            {
                return;
            }

            // The GAC is searched only when the expected placement is exactly InGac; a combined
            // value skips it.
            if (assembly.AssemblyLocations == AssemblyLocationTypes.InGac)
            {
                CheckGAC(server, assembly);
            }

            // Adds .dll unless it is already there (case-insensitive), so "Orders.Schemas" becomes
            // "Orders.Schemas.dll"; .exe is not considered.
            var assemblyName = assembly.Name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                ? assembly.Name
                : $"{assembly.Name}.dll";

            CheckInstallationFolder(server, assembly, assemblyName);
            CheckPipelineFolder(server, assembly, assemblyName);
        }

        private void CheckInstallationFolder(Server server, BizTalkAssembly assembly, string assemblyName)
        {
            if (!_settings.HealthCheckConfiguration.Assemblies.CheckInstallationFolder)
            {
                return;
            }

            // Shortcut as iso-file do not reside in Installation folder
            if (string.IsNullOrEmpty(server.BTInstPath))
            {
                return;
            }

            // Only assemblies whose expected placement is exactly InBizTalkInstFolder are looked
            // for here.
            if (assembly.AssemblyLocations != AssemblyLocationTypes.InBizTalkInstFolder)
            {
                return;
            }

            var relativePath = server.BTInstPath.Replace(":", "$");
            var fullpath = Path.Combine(Path.Combine(@"\\" + server.Name + @"\", relativePath), assemblyName);

            if (CheckFile(fullpath, assembly, out var version, out long size))
            {
                // Assembly also in the Installation folder on the server
                assembly.AssemblyState = assembly.AssemblyState | AssemblyLocationTypes.InBizTalkInstFolder;

                // Path stores the local BTInstPath rather than the UNC path that was checked;
                // CheckPipelineFolder stores the UNC path instead.
                var location = new AssemblyLocations()
                {
                    Server = server,
                    ServerName = server.Name,
                    Path = server.BTInstPath,
                    Version = version,
                    VersionType = "Product Version",
                    AssemblyState = AssemblyLocationTypes.InBizTalkInstFolder,
                    Size = size
                };

                assembly.LocationList.Add(location);
            }
        }

        private void CheckPipelineFolder(Server server, BizTalkAssembly assembly, string assemblyName)
        {
            if (!_settings.HealthCheckConfiguration.Assemblies.CheckPipelineFolder)
            {
                return;
            }

            // Unlike the installation-folder check, this runs for every assembly, whatever its
            // expected placement.
            if (string.IsNullOrEmpty(server.BTPipelineComponentsPath))
            {
                return;
            }

            var relativePath = server.BTPipelineComponentsPath.Replace(":", "$");
            var fullpath = Path.Combine(Path.Combine("\\\\" + server.Name + "\\", relativePath), assemblyName);

            if (CheckFile(fullpath, assembly, out var version, out long size))
            {
                // Assembly also in the Pipeline Components on the server
                assembly.AssemblyState = assembly.AssemblyState | AssemblyLocationTypes.InBizTalkPipelineComponentFolder;

                var location = new AssemblyLocations()
                {
                    Server = server,
                    ServerName = server.Name,
                    Path = fullpath,
                    Version = version,
                    VersionType = "Product Version",
                    AssemblyState = AssemblyLocationTypes.InBizTalkPipelineComponentFolder,
                    Size = size
                };

                assembly.LocationList.Add(location);
            }
        }

        /// <summary>
        /// Probes both the .NET 4 GAC under Microsoft.NET\assembly and the older GAC under
        /// assembly, each in its MSIL, 32-bit and 64-bit parts. Results go to a local list, so
        /// HandleGACSearchResults can tell whether anything was found on this server.
        /// </summary>
        private void CheckGAC(Server server, BizTalkAssembly assembly)
        {
            var paths = new List<string>
            {
                Path.Combine(server.WinDir, @"Microsoft.NET\assembly\GAC_MSIL"),
                Path.Combine(server.WinDir, @"Microsoft.NET\assembly\GAC_32"),
                Path.Combine(server.WinDir, @"Microsoft.NET\assembly\GAC_64"),
                Path.Combine(server.WinDir, @"assembly\GAC_MSIL"),
                Path.Combine(server.WinDir, @"assembly\GAC_32"),
                Path.Combine(server.WinDir, @"assembly\GAC_64"),
            };

            var assemblyName = assembly.Name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                ? assembly.Name
                : $"{assembly.Name}.dll";

            var locations = new List<AssemblyLocations>();

            foreach (var GACPath in paths)
            {
                SearchGACPath(server, assembly, GACPath, assemblyName, locations);
            }

            HandleGACSearchResults(server, assembly, locations);
        }

        private void SearchGACPath(Server server, BizTalkAssembly assembly, string GACPath, string assemblyNameWithExtension, List<AssemblyLocations> locations)
        {
            var relativePath = GACPath.Replace(":", "$");
            // The folder is named after the assembly without .dll, for example
            // "\\BTS01\C$\Windows\Microsoft.NET\assembly\GAC_MSIL\Orders.Schemas".
            var FullGACAssemblyPath = Path.Combine(Path.Combine(@"\\" + server.Name + @"\", relativePath), assembly.Name);

            try
            {
                if (Directory.Exists(FullGACAssemblyPath))
                {
                    SearchGACDirectories(server, assembly, FullGACAssemblyPath, assemblyNameWithExtension, locations);
                }
            }
            catch (Exception ex)
            {
                // An access failure is recorded as an entry with an empty version, and the search
                // goes on with the other roots.
                AddGACErrorLocation(server, FullGACAssemblyPath, ex, locations);
            }
        }

        private void SearchGACDirectories(Server server, BizTalkAssembly assembly, string FullGACAssemblyPath, string assemblyNameWithExtension, List<AssemblyLocations> locations)
        {
            // Each subfolder holds one installed variant of the assembly; CheckFile accepts only
            // the one whose full assembly name matches.
            foreach (var versionFolder in Directory.EnumerateDirectories(FullGACAssemblyPath).ToList())
            {
                string fullpath = Path.Combine(versionFolder, assemblyNameWithExtension);

                if (CheckFile(fullpath, assembly, out string version, out long size))
                {
                    // Avoid duplicates however if Gallerel is on the server.
                    if (locations.FirstOrDefault(l => Strings.Compare(l.Server.Name, server.Name)) == null)
                    {
                        // Every entry in this list belongs to the same server, so the first match,
                        // or an earlier error entry, stops further additions. The remaining roots
                        // are still searched.
                        locations.Add(new AssemblyLocations()
                        {
                            Server = server,
                            ServerName = server.Name,
                            Path = versionFolder,
                            Version = version,
                            VersionType = "Product Version",
                            AssemblyState = AssemblyLocationTypes.InGac,
                            Size = size
                        });
                    }

                }
            }
        }

        private void AddGACErrorLocation(Server server, string FullGACAssemblyPath, Exception ex, List<AssemblyLocations> locations)
        {
            var errorMessage = $"Error accessing {FullGACAssemblyPath} - Exception: {ex.Message}";
            LogError(errorMessage, ex);

            locations.Add(new AssemblyLocations()
            {
                Server = server,
                ServerName = server.Name,
                Path = FullGACAssemblyPath,
                Version = string.Empty,
                VersionType = "Product Version",
                LogText = errorMessage
            });
        }

        private void HandleGACSearchResults(Server server, BizTalkAssembly assembly, List<AssemblyLocations> locations)
        {
            // When nothing is found in any root, a placeholder with version "N/A" is added, and
            // CheckVersions treats it as a failure.
            if (locations.Count == 0)
            {
                assembly.Status = AssemblyStatus.Error;

                locations.Add(new AssemblyLocations()
                {
                    Server = server,
                    ServerName = server.Name,
                    Path = "N/A",
                    Version = "N/A",
                    VersionType = "Product Version",
                    LogText = "Assembly not found in the GAC"
                });
            }

            // All entries, including error and placeholder entries, are appended to the assembly.
            assembly.LocationList.AddRange(locations);
        }

        /// <summary>
        /// Returns true only when the file exists and its assembly full name (name, version,
        /// culture and public key token) equals assembly.FullName as an exact string. A same-named
        /// file of another version therefore counts as not found. For a file that is not a .NET
        /// assembly, GetAssemblyName throws. That error, like a failed permission demand, is logged
        /// as a warning, and the method returns false with an empty version and zero size.
        /// </summary>
        private bool CheckFile(string fullpath, BizTalkAssembly assembly, out string version, out long size)
        {
            version = string.Empty;
            size = 0;

            try
            {
                if (File.Exists(fullpath))
                {
                    // A code access security demand for path discovery; a denial throws and is
                    // caught below.
                    new FileIOPermission(FileIOPermissionAccess.PathDiscovery, fullpath).Demand();

                    FileInfo fileInfo = new FileInfo(fullpath);

                    if (fileInfo != null)
                    {
                        // ProductVersion comes from the file's version resource and can differ
                        // from the assembly version in the full name.
                        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(fileInfo.FullName);

                        if (AssemblyName.GetAssemblyName(fileInfo.FullName).FullName == assembly.FullName)
                        {
                            version = versionInfo.ProductVersion;
                            size = fileInfo.Length;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogWarning($"CheckFile() - Error occurred checking '{fullpath}'.", ex);
            }

            return false;
        }
    }
}
