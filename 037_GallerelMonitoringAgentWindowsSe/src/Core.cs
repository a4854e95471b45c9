/*
 * Hosts the Windows Server monitoring agent and keeps its settings model current. The constructor
 * builds a shared source manager, registers and starts two work items, and opens a web service
 * host whose API is handed the same manager and the coordinator item. The static half merges a
 * freshly loaded settings model into the live settings, and steps an older settings model forward
 * one version string at a time. Several upgrade steps re-read the raw settings file through
 * ReadFromSettingsFile, because the old JSON shape holds data the current model types no longer
 * carry. RefreshToLatestVersion fixes the order of those steps, and finally gives every group,
 * script collection, script and user action a distinct GUID.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using log4net;
using Gallerel.Libraries.Agents.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.WorkerItems;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    /// <summary>
    /// Members used here but not declared in this class (_settings, _version, _currentUser,
    /// _apiConnection, workItemController, _webServiceHost, the logging and verification helpers)
    /// come from the base type.
    /// </summary>
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        /// <summary>
        /// A static logger, so the static settings helpers below can write to it without an
        /// instance.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Core");
        /// <summary>
        /// Created once in the constructor and passed by ref to both work items and to ServiceApi,
        /// so all of them work with this one manager instance.
        /// </summary>
        private readonly SourceManager _sourceManager;

        /// <summary>
        ///     Core is started in Console mode for debugging.
        /// </summary>
        /// <param name="open"></param>
        public Core(ref IServiceSettings settings, bool open = true) : base(typeof(Core), ref settings)
        {
            // The environment here is read from the constructor parameter; the later messages read
            // it from _settings instead.
            LogInformation("Starting Windows Server Monitoring Agent (Version: " + _version + ", Environment: " + settings.Environment + ")");

            // Verify environment
            VerifyEnvironment();

            // This passes the same configuration key name that ReadFromSettingsFile later looks up
            // in AppSettings.
            VerifyIfSettingsFileExists("SettingsFile");

            // Init runs before any work item is built, so the coordinator, the metrics item and
            // the API all receive a manager that is already initialised.
            _sourceManager = new SourceManager(ref _settings);
            _sourceManager.Init();

            // The coordinator is added to the controller before it is started, so StopAll in Stop
            // can reach it. The same pattern follows for the metrics item.
            WindowsServerCoordinatorWorkerItem windowsServerCoordinatorWorkerItem = new WindowsServerCoordinatorWorkerItem(ref _sourceManager, 60000, _currentUser, ref _settings);
            workItemController.AddWorkItem(windowsServerCoordinatorWorkerItem);
            windowsServerCoordinatorWorkerItem.Start();

            // Both work items are built with the same value, 60000, but the metrics item is
            // started with Start(false) rather than the parameterless Start used for the
            // coordinator.
            MetricsWorkerItem metricsWorkerItem = new MetricsWorkerItem(ref _sourceManager, 60000, _currentUser, ref _settings);
            workItemController.AddWorkItem(metricsWorkerItem);
            metricsWorkerItem.Start(false);

            // The coordinator is passed by ref as well, so the API talks to the same coordinator
            // instance that is running.
            ServiceApi serviceApi = new ServiceApi(ref _sourceManager, _version, ref _apiConnection, _currentUser, ref _settings, ref windowsServerCoordinatorWorkerItem);

            //Start WCF Listener
            StartWebServiceHost(typeof(ServiceApi), serviceApi, open);

            // Log success message with endpoint if available
            if (_webServiceHost?.BaseAddresses?.Count > 0)
            {
                // If the host is null or has no base addresses, the null-conditional chain yields
                // a null count, and null > 0 evaluates to false. The constructor then falls
                // through to the generic message without an endpoint.
                LogInformation($"Windows Server Monitoring Agent started successfully and is ready to accept requests at {_webServiceHost.BaseAddresses[0]}");
            }
            else
            {
                // Fallback message, used when no endpoint address can be shown.
                LogInformation("Windows Server Monitoring Agent started successfully (Version: " + _version + ", Environment: " + _settings.Environment + ")");
            }
        }

        /// <summary>
        /// The host is closed before the work items are stopped. Stop only touches state that the
        /// constructor set up.
        /// </summary>
        public void Stop()
        {
            // The null-conditional call makes a repeat of Stop, after the field was cleared below,
            // skip Close rather than throw.
            _webServiceHost?.Close();
            // Clearing the field marks the host as gone for any later Stop call or _webServiceHost
            // check.
            _webServiceHost = null;

            // Will stop all work items and their threads safely.
            // Wait for all to STOP!!
            workItemController.StopAll();
        }

        /// <summary>
        ///     Updates the settings from model.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="settingsModel">The settings model.</param>
        public static void UpdateServiceSettingsFromModel(
            ref ExtendedServiceSettings settings,
            SettingsModel settingsModel)
        {
            // DebugFlag is global, so this switch affects all code that reads it, not just these
            // settings.
            DebugFlag.DebugMode = settingsModel.Debug;

            // Debug output follows the model. The cache time is fixed at 10 whatever the model
            // holds.
            settings.EnableDebugOutput = settingsModel.Debug;
            settings.DefaultCacheTime = 10;
            settings.Environment = settingsModel.Environment;

            // Group merging is last, after the scalar settings have been copied.
            UpdateGroups(settings, settingsModel);
        }

        /// <summary>
        ///     Updates the groups.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="settingsModel">The settings model.</param>
        private static void UpdateGroups(
            ExtendedServiceSettings settings,
            SettingsModel settingsModel)
        {
            // A model without groups does not merge. It replaces the live group list with an empty
            // one, which drops every group currently held in memory.
            if (settingsModel.Groups == null)
            {
                settings.Groups = new List<GroupConfiguration>();
                return;
            }

            // One comparer instance is shared by every group's server-removal pass below.
            NameAddressComparer nameAddressComparer = new NameAddressComparer();

            // Delete Groups from Settings not present in SettingsModel
            settings.Groups.RemoveAll(g => !settingsModel.Groups.Any(sg => Strings.Compare(sg.Name, g.Name)));

            // Add or Update Groups from SettingsModel
            foreach (GroupConfiguration groupFromFile in settingsModel.Groups)
            {
                // Each group is merged inside its own try, so an exception on one group is logged
                // and the rest are still processed. A group that fails partway may be left partly
                // updated.
                try
                {
                    ProcessGroupConfiguration(settings, groupFromFile, nameAddressComparer);
                }
                catch (Exception ex)
                {
                    _log.Error("There is a problem updating the internal Settings", ex);
                    // The loop continues with the next group from the model.
                    continue;
                }
            }
        }

        private static void ProcessGroupConfiguration(
            ExtendedServiceSettings settings,
            GroupConfiguration groupFromFile,
            NameAddressComparer nameAddressComparer)
        {
            // Groups are matched by name through Strings.Compare. If several in-memory groups
            // match, only the first one is updated.
            GroupConfiguration inMemoryGroup = settings.Groups
                .FirstOrDefault(g => Strings.Compare(g.Name, groupFromFile.Name));

            if (inMemoryGroup != null)
            {
                UpdateExistingGroup(inMemoryGroup, groupFromFile, nameAddressComparer);
            }
            else
            {
                // Groups that are new in the model are added as they are, with all their nested
                // lists and options.
                settings.Groups.Add(groupFromFile);
            }
        }

        /// <summary>
        ///     Updates an existing group.
        /// </summary>
        /// <param name="inMemoryGroup">The in-memory group.</param>
        /// <param name="groupFromFile">The group from file.</param>
        /// <param name="nameAddressComparer">The name address comparer.</param>
        private static void UpdateExistingGroup(
            GroupConfiguration inMemoryGroup,
            GroupConfiguration groupFromFile,
            NameAddressComparer nameAddressComparer)
        {
            // Name is copied even though the groups were matched by name, so the stored spelling
            // follows the file whenever Strings.Compare treats two spellings as equal.
            inMemoryGroup.Enabled = groupFromFile.Enabled;
            inMemoryGroup.Name = groupFromFile.Name;
            inMemoryGroup.Description = groupFromFile.Description;

            // Servers are updated before the event-log clean-up, because
            // CleanEventLogClearSettings filters by the addresses of the in-memory servers as they
            // stand after this update.
            UpdateServerList(inMemoryGroup, groupFromFile, nameAddressComparer);

            // This call replaces inMemoryGroup.EventLogOptions with the file's list reference. The
            // clean-up that follows edits the option objects in groupFromFile's list, and those
            // are then the same objects the in-memory group holds.
            UpdateGroupProperties(inMemoryGroup, groupFromFile);

            // The argument order is file group first, in-memory group second. Only the file
            // group's options are edited.
            CleanEventLogClearSettings(groupFromFile, inMemoryGroup);
        }

        /// <summary>
        /// Servers are matched for update by Name only, but removal at the end uses
        /// nameAddressComparer against the file's list. A kept server therefore has to satisfy that
        /// comparer, not just share a name. New servers are appended as the model's own entries.
        /// </summary>
        private static void UpdateServerList(
            GroupConfiguration inMemoryGroup,
            GroupConfiguration groupFromFile,
            NameAddressComparer nameAddressComparer)
        {
            // Update existing servers or add new ones
            foreach (WindowsServerEntry server in groupFromFile.Servers)
            {
                // If several in-memory servers share a name, only the first one receives the
                // file's values.
                WindowsServerEntry existingServer = inMemoryGroup.Servers
                    .FirstOrDefault(s => Strings.Compare(s.Name, server.Name));

                if (existingServer != null)
                {
                    // Update existing server
                    existingServer.Enabled = server.Enabled;
                    // Address is overwritten too, which changes which event-log clear settings
                    // survive CleanEventLogClearSettings.
                    existingServer.Description = server.Description;
                    existingServer.Address = server.Address;
                }
                else
                {
                    // Add new server
                    inMemoryGroup.Servers.Add(server);
                }
            }

            // Remove servers not in the file
            inMemoryGroup.Servers.RemoveAll(s => !groupFromFile.Servers.Contains(s, nameAddressComparer));
        }

        /// <summary>
        /// Every property here is a plain assignment, so lists and option objects are replaced by
        /// the file's instances rather than merged entry by entry. Anything that existed only in
        /// memory is lost.
        /// </summary>
        private static void UpdateGroupProperties(
            GroupConfiguration inMemoryGroup,
            GroupConfiguration groupFromFile)
        {
            // Restart, uptime and reboot-check settings are taken over unchanged, including null
            // values from the file.
            inMemoryGroup.EnabledRestartServer = groupFromFile.EnabledRestartServer;
            inMemoryGroup.RestartDuration = groupFromFile.RestartDuration;
            inMemoryGroup.UptimeErrorTimeSpan = groupFromFile.UptimeErrorTimeSpan;
            inMemoryGroup.UptimeWarningTimeSpan = groupFromFile.UptimeWarningTimeSpan;
            inMemoryGroup.RebootCheckPendingFileRenames = groupFromFile.RebootCheckPendingFileRenames;
            inMemoryGroup.FreeDisk = groupFromFile.FreeDisk;
            inMemoryGroup.FreeDiskSpecifics = groupFromFile.FreeDiskSpecifics;
            inMemoryGroup.CertificateUsage = groupFromFile.CertificateUsage;
            inMemoryGroup.FreeMemory = groupFromFile.FreeMemory;
            inMemoryGroup.CpuUsageLimitOverall = groupFromFile.CpuUsageLimitOverall;
            inMemoryGroup.CpuUsageLimitCores = groupFromFile.CpuUsageLimitCores;
            inMemoryGroup.NetworkUsageLimit = groupFromFile.NetworkUsageLimit;
            inMemoryGroup.WindowsServicesOptions = groupFromFile.WindowsServicesOptions;
            inMemoryGroup.WindowsScheduledTaskOptions = groupFromFile.WindowsScheduledTaskOptions;
            inMemoryGroup.WindowsScheduledTaskSpecifics = groupFromFile.WindowsScheduledTaskSpecifics;
            inMemoryGroup.WindowsScheduledTaskFilters = groupFromFile.WindowsScheduledTaskFilters;
            inMemoryGroup.EventLogOptions = groupFromFile.EventLogOptions;
            inMemoryGroup.PingOptions = groupFromFile.PingOptions;

            // IIS options.
            inMemoryGroup.IISOptions = groupFromFile.IISOptions;

            // Script collections are replaced as a whole list, together with their authentication
            // and GUIDs.
            inMemoryGroup.PowerShellScriptCollections = groupFromFile.PowerShellScriptCollections;
        }

        /// <summary>
        /// Keeps only the clear settings whose Address matches the address of a server still in the
        /// in-memory group. Example: with servers at addresses A and B, clear settings for A and C
        /// reduce to just A. Options with a null ClearSettings list are left alone.
        /// </summary>
        private static void CleanEventLogClearSettings(GroupConfiguration groupFromFile, GroupConfiguration inMemoryGroup)
        {
            // Clean from orphaned EventLogClearSettings.
            if (groupFromFile.EventLogOptions == null)
            {
                // Without event-log options there is nothing to filter.
                return;
            }

            foreach (EventLogOptions eventLogOption in groupFromFile.EventLogOptions)
            {
                if (eventLogOption.ClearSettings == null)
                {
                    // A null list stays null here. It is not turned into an empty one.
                    continue;
                }

                // A new list is built and assigned, so the old list object is not changed in
                // place.
                eventLogOption.ClearSettings = eventLogOption.ClearSettings
                    .Where(cs => inMemoryGroup.Servers.Any(s => Strings.Compare(s.Address, cs.Address)))
                    .ToList();
            }
        }

        /// <summary>
        ///     Upgrade Settings if we changed to a new version of the settingsfile.
        /// </summary>
        /// <param name="settingsModel">The settings model.</param>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // Every upgrade step iterates over Groups, so a missing list is replaced by an empty
            // one first.
            if (settingsModel.Groups == null)
            {
                settingsModel.Groups = new List<GroupConfiguration>();
            }

            // Each step acts only when Version equals the exact string it expects, and then writes
            // the next version. Because the steps run in this order, a 1.0 file walks through
            // every step to 4.3 in one call. A version that no step expects passes through
            // unchanged.
            UpgradeFrom1_0To1_1(settingsModel);
            UpgradeFrom1_1To1_7(settingsModel);
            // Runs whatever the version is. It comes before the 1.7 to 2.0 step, which
            // dereferences WindowsServicesOptions and loops over EventLogOptions on every group.
            EnsureGroupDefaults(settingsModel);
            UpgradeFrom1_7To2_0(settingsModel);
            UpgradeFrom2_0To2_7(settingsModel);
            UpgradeFrom2_7To2_9(settingsModel);
            UpgradeFrom2_9To3_0(settingsModel);
            UpgradeFrom3_0To3_4(settingsModel);
            UpgradeFrom3_4To4_0(settingsModel);

            // The 4.x steps each check their own version, so a model already at 4.3 reaches GUID
            // assignment without any change.
            UpgradeFrom4_0To4_1(settingsModel);

            UpgradeFrom4_1To4_2(settingsModel);

            UpgradeFrom4_2To4_3(settingsModel);

            // GUIDs are assigned after all upgrades, so groups appended by the 3.0 step and
            // collections rebuilt by the 4.2 step also get identifiers.
            EnsureConfigurationGuids(settingsModel);

            // The global debug flag follows the refreshed model, just as in
            // UpdateServiceSettingsFromModel.
            DebugFlag.DebugMode = settingsModel.Debug;
            return settingsModel;
        }

        /// <summary>
        /// One seen-set covers all four levels, so a GUID must be distinct across groups,
        /// collections, scripts and user actions together. In walk order, the first holder of a
        /// GUID keeps it and any later duplicate is given a new one.
        /// </summary>
        private static void EnsureConfigurationGuids(SettingsModel settingsModel)
        {
            if (settingsModel?.Groups == null)
            {
                return;
            }

            HashSet<Guid> seenGuids = new HashSet<Guid>();

            // Null groups are skipped and keep no GUID. Null nested lists are read as empty but
            // are not replaced on the model.
            foreach (GroupConfiguration group in settingsModel.Groups.Where(g => g != null))
            {
                group.Guid = EnsureUniqueGuid(group.Guid, seenGuids);

                // Collections are visited in list order, and each one's scripts come before the
                // next collection, which fixes who keeps a duplicated GUID.
                foreach (PowerShellScriptCollection collection in (group.PowerShellScriptCollections ?? new List<PowerShellScriptCollection>()).Where(c => c != null))
                {
                    collection.Guid = EnsureUniqueGuid(collection.Guid, seenGuids);

                    foreach (PowerShellScript powerShell in (collection.PowerShells ?? new List<PowerShellScript>()).Where(ps => ps != null))
                    {
                        powerShell.Guid = EnsureUniqueGuid(powerShell.Guid, seenGuids);

                        foreach (PowerShellScriptAction userAction in (powerShell.UserActions ?? new List<PowerShellScriptAction>()).Where(a => a != null))
                        {
                            userAction.Guid = EnsureUniqueGuid(userAction.Guid, seenGuids);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A current value is kept only if it is present, is not Guid.Empty, and has not been seen
        /// yet. The &amp;&amp; order matters: seen.Add runs, and records the value, only after the
        /// first two checks pass.
        /// </summary>
        private static Guid EnsureUniqueGuid(Guid? current, HashSet<Guid> seen)
        {
            if (current.HasValue && current.Value != Guid.Empty && seen.Add(current.Value))
            {
                return current.Value;
            }

            Guid newGuid;

            do
            {
                // The loop repeats until it draws a GUID that the set does not already hold, so
                // the returned value is recorded as seen.
                newGuid = Guid.NewGuid();
            } while (!seen.Add(newGuid));

            return newGuid;
        }

        /// <summary>
        /// String.Compare returns 0 on equality, so only a version of exactly "1.0" goes on. Groups
        /// that lack service or scheduled-task options get the defaults below: polling every 30, a
        /// warning after 25 hours, an error after 26 hours, and a seven-day look-back.
        /// </summary>
        private static void UpgradeFrom1_0To1_1(SettingsModel settingsModel)
        {
            // New "Optional" WindowsServices support from Version 1.1
            if (String.Compare(settingsModel.Version, "1.0") != 0)
            {
                return;
            }

            // Update to 1.1
            settingsModel.Version = "1.1";

            // Existing option objects are left untouched. Only null ones are filled.
            foreach (GroupConfiguration g in settingsModel.Groups)
            {
                if (g.WindowsServicesOptions == null)
                {
                    // Services start enabled, and include disabled and manual ones.
                    g.WindowsServicesOptions = new WindowsServicesOptions
                    {
                        Enabled = true,
                        PollingInterval = 30,
                        IncludeDisabled = true,
                        IncludeManual = true
                    };
                }

                if (g.WindowsScheduledTaskOptions == null)
                {
                    // Scheduled tasks start enabled but exclude the Microsoft Windows tasks and
                    // disabled tasks.
                    g.WindowsScheduledTaskOptions = new WindowsScheduledTaskOptions
                    {
                        Enabled = true,
                        PollingInterval = 30,
                        IncludeMicrosoftWindows = false,
                        IncludeDisabled = false,
                        ErrorTimeSpan = new TimeSpan(26, 0, 0),
                        WarningTimeSpan = new TimeSpan(25, 0, 0),
                        MaxLookBackTime = TimeSpan.FromDays(7)
                    };
                }
            }
        }

        // Added WindowServiceExclusion (not  IncludeFilter) support in 1.2 Do nothing.
        // Updated "useAuthentication" default value to true in 1.2

        /// <summary>
        ///     Upgrades the settings settingsModel from 1.1 to 1.7.
        /// </summary>
        /// <param name="settingsModel">The settingsModel.</param>
        private static void UpgradeFrom1_1To1_7(SettingsModel settingsModel)
        {
            // Added WindowServiceExclusion (not IncludeFilter) support in 1.2 Do nothing.
            // Updated "useAuthentication" default value to true in 1.2

            if (String.Compare(settingsModel.Version, "1.1") == 0)
            {
                // The checks in this method cascade: a model at 1.1 becomes 1.2, the next check
                // then sees 1.2, and so on until 1.7. Only the 1.5 to 1.6 step changes any data.
                settingsModel.Version = "1.2";
            }

            // Upgraded to 1.3
            // Skip Migrating Event Logs Cache Settings.
            if (String.Compare(settingsModel.Version, "1.2") == 0)
            {
                settingsModel.Version = "1.3";
            }

            // Upgraded to 1.4
            // Scheduled Tasks - Added specific traps.
            if (String.Compare(settingsModel.Version, "1.3") == 0)
            {
                settingsModel.Version = "1.4";
            }

            // Upgraded to 1.5
            // MachineInformation - BuildNumber used for determining OS Version.
            // Skip upgrade migration action because of it is fixed in the GenerateOperatingSystemVersion.
            if (String.Compare(settingsModel.Version, "1.4") == 0)
            {
                settingsModel.Version = "1.5";
            }

            // Upgraded to 1.6
            // EventLogs - Source field now contains comma separated Event Sources to monitor.
            if (string.Compare(settingsModel.Version, "1.5") == 0)
            {
                // Sources are migrated before the version moves to 1.6. If the migration throws,
                // for example when the settings file cannot be read, the version stays at 1.5.
                MigrateEventLogSources(settingsModel);
                settingsModel.Version = "1.6";
            }

            // Upgraded to 1.7
            // IIS - Added support for Pings to SiteOptions (HttpWebRequest).
            if (string.Compare(settingsModel.Version, "1.6") == 0) settingsModel.Version = "1.7";
        }

        /// <summary>
        ///     Migrates the event log sources from version 1.5 to 1.6.
        /// </summary>
        /// <param name="settingsModel">The settingsModel.</param>
        private static void MigrateEventLogSources(SettingsModel settingsModel)
        {
            // Reads the raw file, because the old layout kept a single Source string per event-log
            // option under "WindowsServers". Entries are paired by position: the n-th file entry
            // goes with the n-th group, and the m-th option with the m-th EventLogOptions item.
            // Example: Source "X" becomes Sources = [ { Name = "X" } ]. The whole string becomes
            // one source name and is not split.
            JObject contentJson = JObject.Parse(ReadFromSettingsFile());
            int serverCount = 0;

            JToken hostsWithLogs = contentJson["WindowsServers"];

            // With no "WindowsServers" key the model is left unchanged. The caller still moves the
            // version to 1.6.
            if (hostsWithLogs == null) return;

            foreach (JToken ws in hostsWithLogs)
            {
                int eventLogOptions = 0;
                JToken options = ws["EventLogOptions"];

                if (options != null)
                {
                    foreach (JToken option in options)
                    {
                        string source = (string)option["Source"];
                        // Positions beyond the model's groups or options are skipped without
                        // error. Both counters still advance, so later entries keep their
                        // positional pairing.
                        if (serverCount < settingsModel.Groups.Count
                            && settingsModel.Groups[serverCount].EventLogOptions != null
                            && eventLogOptions < settingsModel.Groups[serverCount].EventLogOptions.Count)
                        {
                            settingsModel.Groups[serverCount].EventLogOptions[eventLogOptions].Sources = new List<EventLogSource>
                            {
                                new EventLogSource { Name = source }
                            };
                        }

                        // The option counter advances even when a write was skipped.
                        eventLogOptions++;
                    }
                }

                // One server entry from the file corresponds to one group index.
                serverCount++;
            }
        }

        /// <summary>
        ///     Ensures the group (Windows Server) defaults are set for all groups (WindowsServers).
        /// </summary>
        /// <param name="settingsModel">The settingsModel.</param>
        private static void EnsureGroupDefaults(SettingsModel settingsModel)
        {
            // Fills defaults on every group, whatever the settings version.
            foreach (GroupConfiguration g in settingsModel.Groups)
            {
                EnsureWindowsServicesDefaults(g);
                EnsureScheduledTaskDefaults(g);
                EnsureEventLogDefaults(g);
                EnsureNetworkDefaults(g);
            }
        }

        /// <summary>
        /// Each early return ends the method. A freshly created default, or a newly created empty
        /// filter list, is never walked. Filter names are normalised only when a filter list
        /// already existed.
        /// </summary>
        private static void EnsureWindowsServicesDefaults(GroupConfiguration wso)
        {
            if (wso.WindowsServicesOptions == null)
            {
                wso.WindowsServicesOptions = WindowsServicesOptions.Default();
                return;
            }

            if (wso.WindowsServicesOptions.WindowsServiceFilters == null)
            {
                wso.WindowsServicesOptions.WindowsServiceFilters = new List<WindowsServiceFilter>();
                return;
            }

            foreach (WindowsServiceFilter filter in wso.WindowsServicesOptions.WindowsServiceFilters)
            {
                // string.IsNullOrEmpty is true for null too, so this turns null filter names into
                // empty strings, and empty ones stay empty.
                if (string.IsNullOrEmpty(filter.DisplayNameFilter))
                {
                    filter.DisplayNameFilter = string.Empty;
                }

                if (string.IsNullOrEmpty(filter.ServiceNameFilter))
                {
                    filter.ServiceNameFilter = string.Empty;
                }
            }
        }

        /// <summary>
        /// The specifics list is created first, so the loop below always has a list to walk. Each
        /// specific gets an empty exit-code list if it had none.
        /// </summary>
        private static void EnsureScheduledTaskDefaults(GroupConfiguration wso)
        {
            if (wso.WindowsScheduledTaskSpecifics == null)
            {
                wso.WindowsScheduledTaskSpecifics = new List<WindowsScheduledTaskSpecific>();
            }

            foreach (WindowsScheduledTaskSpecific wsus in wso.WindowsScheduledTaskSpecifics)
            {
                if (wsus.ExpectedExitCodes == null)
                {
                    wsus.ExpectedExitCodes = new List<ExitCode>();
                }
            }

            if (wso.WindowsScheduledTaskFilters == null)
            {
                wso.WindowsScheduledTaskFilters = new List<WindowsScheduledTaskFilter>();
            }
        }

        /// <summary>
        /// Every event-log option ends with non-null Sources, InstanceIds and EventData lists.
        /// Existing entries are kept.
        /// </summary>
        private static void EnsureEventLogDefaults(GroupConfiguration wso)
        {
            if (wso.EventLogOptions == null)
            {
                wso.EventLogOptions = new List<EventLogOptions>();
            }

            foreach (EventLogOptions elo in wso.EventLogOptions)
            {
                if (elo.Sources == null)
                {
                    elo.Sources = new List<EventLogSource>();
                }

                if (elo.InstanceIds == null)
                {
                    elo.InstanceIds = new List<EventLogInstanceId>();
                }

                if (elo.EventData == null)
                {
                    elo.EventData = new List<EventLogEventData>();
                }
            }
        }

        /// <summary>
        /// A missing IIS section is created disabled, and missing ping options become an empty
        /// list.
        /// </summary>
        private static void EnsureNetworkDefaults(GroupConfiguration wso)
        {
            if (wso.PingOptions == null)
            {
                wso.PingOptions = new List<PingOptions>();
            }

            if (wso.IISOptions == null)
            {
                wso.IISOptions = new IISOptions
                {
                    Enabled = false
                };
            }
        }

        /// <summary>
        ///     Upgrades the settings settingsModel from 1.7 to 2.0.
        /// </summary>
        /// <param name="settingsModel">The settingsModel.</param>
        private static void UpgradeFrom1_7To2_0(SettingsModel settingsModel)
        {
            // 1.7 to 1.8 enables every group unconditionally, whatever its previous Enabled value.
            if (String.Compare(settingsModel.Version, "1.7") == 0)
            {
                settingsModel.Version = "1.8";

                // Community Release
                foreach (GroupConfiguration g in settingsModel.Groups)
                {
                    // Enable
                    g.Enabled = true;

                    // WindowsServicesOptions is known to be set here, because EnsureGroupDefaults
                    // ran just before this step.
                    if (g.WindowsServicesOptions.WindowsServiceFilters == null)
                    {
                        g.WindowsServicesOptions.WindowsServiceFilters = new List<WindowsServiceFilter>();
                    }
                }
            }

            // Quotas are migrated only when passing through 1.8.
            if (String.Compare(settingsModel.Version, "1.8") == 0)
            {
                settingsModel.Version = "1.9";
                // Version 1.9 - Migrating to ORMi
                // New quota system, remove redundant settings.

                // FreeDisk.EvaluationType = "Percent" earlier Version - is deleted.
                // MemoryQuota.EvaluationType = "Percent" earlier Version - is deleted.
                // Quotas < 1 - set default values.
                MigrateDiskAndMemoryQuotas(settingsModel);
            }

            // Every event-log option is enabled and its description cleared. This relies on
            // EventLogOptions not being null, which EnsureGroupDefaults guaranteed.
            if (String.Compare(settingsModel.Version, "1.9") == 0)
            {
                settingsModel.Version = "2.0";
                // Event Log Options - Enabled and Title
                foreach (GroupConfiguration g in settingsModel.Groups)
                {
                    foreach (EventLogOptions elo in g.EventLogOptions)
                    {
                        elo.Enabled = true;
                        elo.Description = string.Empty;
                    }
                }
            }

            // CreateNewCertificateUsageForWindowsServer assigns a new object, so any existing
            // certificate usage on the group is replaced. Server restart is turned off with a
            // duration of 60.
            if (string.Compare(settingsModel.Version, "2.0") == 0)
            {
                settingsModel.Version = "2.1";

                // Certificate Support - Community Edition Version.
                foreach (GroupConfiguration wso in settingsModel.Groups)
                {
                    CreateNewCertificateUsageForWindowsServer(wso);

                    wso.EnabledRestartServer = false;
                    wso.RestartDuration = 60;
                }
            }
        }

        /// <summary>
        /// Disk and memory quotas are migrated group by group. The method expects FreeDisk,
        /// FreeDiskSpecifics and FreeMemory to be set.
        /// </summary>
        private static void MigrateDiskAndMemoryQuotas(SettingsModel settingsModel)
        {
            foreach (GroupConfiguration wso in settingsModel.Groups)
            {
                MigrateDiskQuotas(wso);
                MigrateMemoryQuotas(wso);
            }
        }

        /// <summary>
        /// For percent evaluation, the old limits are cast to int quotas, which truncates toward
        /// zero: an ErrorLimit of 7.9 gives a quota of 7. Any quota above 100 is then reset, errors
        /// to 5 and warnings to 10. A WarningQuota of 150 therefore becomes 10. These range checks
        /// run for every evaluation type.
        /// </summary>
        private static void MigrateDiskQuotas(GroupConfiguration wso)
        {
            if (wso.FreeDisk.EvaluationType == FreeEvaluationType.Percent)
            {
                wso.FreeDisk.ErrorQuota = (int)wso.FreeDisk.ErrorLimit;
                wso.FreeDisk.WarningQuota = (int)wso.FreeDisk.WarningLimit;
            }

            if (wso.FreeDisk.ErrorQuota > 100)
            {
                wso.FreeDisk.ErrorQuota = 5;
            }

            if (wso.FreeDisk.WarningQuota > 100)
            {
                wso.FreeDisk.WarningQuota = 10;
            }

            // Per-drive specifics follow the same conversion and the same caps as the group-wide
            // disk setting.
            foreach (SpecificFreeLimit specific in wso.FreeDiskSpecifics)
            {
                if (specific.EvaluationType == FreeEvaluationType.Percent)
                {
                    specific.ErrorQuota = (int)specific.ErrorLimit;
                    specific.WarningQuota = (int)specific.WarningLimit;
                }

                if (specific.ErrorQuota > 100)
                {
                    specific.ErrorQuota = 5;
                }

                if (specific.WarningQuota > 100)
                {
                    specific.WarningQuota = 10;
                }
            }
        }

        /// <summary>
        /// Unlike the disk migration, memory returns early for non-percent evaluation. Its caps of
        /// 5 and 10 are therefore applied only to percent-based memory quotas.
        /// </summary>
        private static void MigrateMemoryQuotas(GroupConfiguration wso)
        {
            if (wso.FreeMemory.EvaluationType != FreeEvaluationType.Percent)
            {
                return;
            }

            wso.FreeMemory.ErrorQuota = (int)wso.FreeMemory.ErrorLimit;
            wso.FreeMemory.WarningQuota = (int)wso.FreeMemory.WarningLimit;

            if (wso.FreeMemory.ErrorQuota > 100)
            {
                wso.FreeMemory.ErrorQuota = 5;
            }

            if (wso.FreeMemory.WarningQuota > 100)
            {
                wso.FreeMemory.WarningQuota = 10;
            }
        }

        /// <summary>
        ///     Upgrades the settings settingsModel from 2.1 to 2.7.
        /// </summary>
        /// <param name="settingsModel">The settings model.</param>
        private static void UpgradeFrom2_0To2_7(SettingsModel settingsModel)
        {
            // Changed UserName input form to real Active Directory browser - no action needed 2.2
            if (Strings.Compare(settingsModel.Version, "2.1"))
            {
                settingsModel.Version = "2.2";
            }

            // Added new parameters to CertificationUsage for "Local System Certificates and "Stored in other user certificate stores" - 2.3
            if (Strings.Compare(settingsModel.Version, "2.2"))
            {
                // Existing certificate usages lose their current-user display name and their
                // other-user stores. Groups without one get a new default.
                settingsModel.Version = "2.3";

                foreach (GroupConfiguration wso in settingsModel.Groups)
                {
                    UpdateOrInitCertificateUsage(wso);
                }
            }

            if (Strings.Compare(settingsModel.Version, "2.3"))
            {
                // The same reset as in 2.3 runs again, and revocation is set to NoCheck over the
                // entire chain.
                settingsModel.Version = "2.4";

                foreach (GroupConfiguration group in settingsModel.Groups)
                {
                    UpdateOrInitCertificateUsage(group);

                    group.CertificateUsage.RevocationMode = X509RevocationMode.NoCheck;
                    group.CertificateUsage.RevocationFlag = X509RevocationFlag.EntireChain;
                }
            }

            if (Strings.Compare(settingsModel.Version, "2.4"))
            {
                // This assumes WindowsServicesOptions is set on every group. For groups that
                // existed when EnsureGroupDefaults ran, that is guaranteed.
                settingsModel.Version = "2.5";

                foreach (GroupConfiguration group in settingsModel.Groups)
                {
                    group.WindowsServicesOptions.ExcludeCommonWindowsServices = true;
                }
            }

            if (Strings.Compare(settingsModel.Version, "2.5"))
            {
                // This repeats the 2.4 work, so a model passing through both steps has its
                // other-user certificate data cleared twice.
                settingsModel.Version = "2.6";

                foreach (GroupConfiguration wso in settingsModel.Groups)
                {
                    UpdateOrInitCertificateUsage(wso);

                    wso.CertificateUsage.RevocationMode = X509RevocationMode.NoCheck;
                    wso.CertificateUsage.RevocationFlag = X509RevocationFlag.EntireChain;
                }
            }

            // From here on the version checks pass ignoreCase: true.
            if (Strings.Compare(settingsModel.Version, "2.6", ignoreCase: true))
            {
                settingsModel.Version = "2.7";

                foreach (GroupConfiguration group in settingsModel.Groups)
                {
                    if (group.PowerShellScriptCollections == null)
                    {
                        group.PowerShellScriptCollections = new List<PowerShellScriptCollection>();
                    }
                }
            }
        }

        private static void UpgradeFrom2_7To2_9(SettingsModel settingsModel)
        {
            // ScheduledTaskCheck - Have added new parameter "AllowDisabled = true". Defaults to "false" - don't raise error for Disabled Tasks.
            if (Strings.Compare(settingsModel.Version, "2.7", ignoreCase: true))
            {
                // All scheduled-task specifics across groups are flattened into one list. Each one
                // gets AllowDisabled = false.
                settingsModel.Version = "2.8";
                List<WindowsScheduledTaskSpecific> taskSpecifics = settingsModel.Groups
                    .Where(wso => wso.WindowsScheduledTaskSpecifics != null && wso.WindowsScheduledTaskSpecifics.Count > 0)
                    .SelectMany(wso => wso.WindowsScheduledTaskSpecifics)
                    .ToList();

                foreach (WindowsScheduledTaskSpecific wsts in taskSpecifics)
                {
                    wsts.AllowDisabled = false;
                }
            }

            // Added new parameter to EventLogOptions Set a default MaxLookBackTime - 7 days
            if (Strings.Compare(settingsModel.Version, "2.8", ignoreCase: true))
            {
                // The event-log look-back is set as the plain number 7 on every option.
                settingsModel.Version = "2.9";
                List<EventLogOptions> eventLogOptions = settingsModel.Groups
                    .Where(group => group.EventLogOptions != null && group.EventLogOptions.Count > 0)
                    .SelectMany(group => group.EventLogOptions)
                    .ToList();

                foreach (EventLogOptions elo in eventLogOptions)
                {
                    elo.MaxLookBackTime = 7;
                }
            }
        }

        /// <summary>
        /// Each old "WindowsServers" entry is deserialized as a whole group and appended to the
        /// model's groups. Its top-level Enabled, Name, Description and Address become the group's
        /// single server. Example: an entry named S with address A becomes a group S holding one
        /// server S at A.
        /// </summary>
        private static void UpgradeFrom2_9To3_0(SettingsModel settingsModel)
        {
            // 3.0 - Windows Servers are migrated into Groups holding a list of Servers.
            if (!Strings.Compare(settingsModel.Version, "2.9", ignoreCase: true))
            {
                return;
            }

            // The version is set before the file is read. If the file has no "WindowsServers" key,
            // the model still ends at 3.0 with no groups added.
            settingsModel.Version = "3.0";

            JObject json = JObject.Parse(ReadFromSettingsFile());
            JToken windowsServers = json["WindowsServers"];

            if (windowsServers == null)
            {
                return;
            }

            foreach (JToken ws in windowsServers)
            {
                GroupConfiguration group = JsonConvert.DeserializeObject<GroupConfiguration>(ws.ToString());
                settingsModel.Groups.Add(group);

                // The group was already added above. Because the list holds the same object,
                // setting Servers afterwards still affects the stored group.
                group.Servers = new List<WindowsServerEntry>();
                WindowsServerEntry server = new WindowsServerEntry
                {
                    Enabled = (bool)ws["Enabled"],
                    Name = (string)ws["Name"],
                    Description = (string)ws["Description"],
                    Address = (string)ws["Address"]
                };

                group.Servers.Add(server);

                // 3.0 - Added support for EventLogClearSettings.
                UpdateEventLogClearSettingsFromOldConfig(ws, group, server);
            }
        }

        /// <summary>
        /// Chains the four 3.x steps. Each one checks its own version, so a model can enter at any
        /// of them.
        /// </summary>
        private static void UpgradeFrom3_0To3_4(SettingsModel settingsModel)
        {
            UpgradeFrom3_0To3_1(settingsModel);

            UpgradeFrom3_1To3_2(settingsModel);

            UpgradeFrom3_2To3_3(settingsModel);

            UpgradeFrom3_3To3_4(settingsModel);
        }

        /// <summary>
        /// 3.1 only moves the version forward. No data changes.
        /// </summary>
        private static void UpgradeFrom3_0To3_1(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "3.0", ignoreCase: true))
            {
                return;
            }

            settingsModel.Version = "3.1";
        }

        /// <summary>
        /// Clear settings are migrated after the version is set to 3.2.
        /// </summary>
        private static void UpgradeFrom3_1To3_2(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "3.1", ignoreCase: true))
            {
                return;
            }

            settingsModel.Version = "3.2";
            MigrateEventLogClearSettings(settingsModel);
        }

        /// <summary>
        /// Every group's IIS section gets a new log-file option: enabled, with an error limit of
        /// 1024 and a warning limit of 512. Any existing log-file option is replaced.
        /// </summary>
        private static void UpgradeFrom3_2To3_3(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "3.2", ignoreCase: true))
            {
                return;
            }

            settingsModel.Version = "3.3";
            // IIS LogFiles Option
            foreach (GroupConfiguration group in settingsModel.Groups)
            {
                group.IISOptions.LogFiles = new IISLogFilesOption
                {
                    Enabled = true,
                    ErrorLimit = 1024,
                    WarningLimit = 512
                };
            }
        }

        /// <summary>
        /// Each event-log option gets an empty clear-settings list if it has none.
        /// </summary>
        private static void UpgradeFrom3_3To3_4(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "3.3", ignoreCase: true))
            {
                return;
            }

            settingsModel.Version = "3.4";

            foreach (GroupConfiguration group in settingsModel.Groups)
            {
                InitializeEventLogClearSettings(group);
            }
        }

        /// <summary>
        /// Only null lists are replaced. Existing clear settings are kept.
        /// </summary>
        private static void InitializeEventLogClearSettings(GroupConfiguration group)
        {
            foreach (EventLogOptions eventLogOption in group.EventLogOptions)
            {
                if (eventLogOption.ClearSettings == null)
                {
                    eventLogOption.ClearSettings = [];
                }
            }
        }

        /// <summary>
        /// For every group that has event-log options, the raw file is parsed again. The raw
        /// "Groups" entry whose deserialized name matches is used, and its old clear dates are
        /// copied for each server of the in-memory group.
        /// </summary>
        private static void MigrateEventLogClearSettings(SettingsModel settingsModel)
        {
            foreach (GroupConfiguration group in settingsModel.Groups)
            {
                if (group.EventLogOptions == null || group.EventLogOptions.Count == 0)
                {
                    continue;
                }

                // The file is read inside the loop, so it is read once for each group that has
                // event-log options.
                JObject json = JObject.Parse(ReadFromSettingsFile());
                JToken hostsWithLogs = json["Groups"];

                if (hostsWithLogs == null)
                {
                    continue;
                }

                foreach (JToken ws in hostsWithLogs)
                {
                    GroupConfiguration group2 = JsonConvert.DeserializeObject<GroupConfiguration>(ws.ToString());

                    // Entries that fail to deserialize, or whose name does not match, are skipped.
                    // If several raw entries match, each of them adds clear settings.
                    if (group2 == null || !Strings.Compare(group2.Name, group.Name))
                    {
                        continue;
                    }

                    foreach (WindowsServerEntry server in group.Servers)
                    {
                        // Clear settings from the raw group entry with the same name are applied to
                        // every server of this group. Entries are matched by event-log name.
                        UpdateEventLogClearSettingsFromOldConfig(ws, group, server);
                    }
                }
            }
        }

        /// <summary>
        /// Diagnostics are created enabled only if they are missing. Only groups that already have
        /// certificate usage get the stricter defaults. Groups without it are left without.
        /// </summary>
        private static void UpgradeFrom3_4To4_0(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "3.4", ignoreCase: true)) return;

            settingsModel.Version = "4.0";

            // Create DiagnosticsOptions if it doesn't exist
            if (settingsModel.DiagnosticsOptions == null)
            {
                settingsModel.DiagnosticsOptions = new DiagnosticsOptions
                {
                    Enabled = true
                };
            }

            // Initialize CertificateMonitoring settings with secure defaults for existing configurations
            foreach (CertificateUsage certUsage in settingsModel.Groups
                .Where(group => group.CertificateUsage != null)
                .Select(group => group.CertificateUsage))
            {
                InitializeCertificateUsageDefaults(certUsage);
            }
        }

        /// <summary>
        /// Every group has the pending-file-rename reboot check turned off.
        /// </summary>
        private static void UpgradeFrom4_0To4_1(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "4.0", ignoreCase: true)) return;

            settingsModel.Version = "4.1";

            // Pending File Rename Check System
            foreach (GroupConfiguration group in settingsModel.Groups)
            {
                group.RebootCheckPendingFileRenames = false;
            }
        }

        /// <summary>
        /// This step does several things. It enables every other-user certificate entry on groups
        /// that use other-user stores. It turns off authentication for servers with a missing user
        /// name or password. It then rebuilds each group's script collections from the legacy
        /// "PowerShells" array in the raw file, paired by position.
        /// </summary>
        private static void UpgradeFrom4_1To4_2(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "4.1", ignoreCase: true)) return;

            // The where clause uses ?. and == true, so null groups or null certificate usages are
            // filtered out. A null OtherUsers list yields no users.
            List<Models.Settings.User> certificateUsers = (from g in settingsModel.Groups
                                                           where g?.CertificateUsage?.StoreLocationOtherUsers == true
                                                           let users = g.CertificateUsage.OtherUsers ?? Enumerable.Empty<Models.Settings.User>()
                                                           from user in users
                                                           select user).ToList();

            // Only users in groups whose StoreLocationOtherUsers is true are enabled.
            certificateUsers.ForEach(u => u.Enabled = true);

            // The servers selected are the ones that want authentication but lack either a user
            // name or a password, where string.IsNullOrEmpty counts null and "" alike.
            var remoteServers = (from g in settingsModel.Groups
                                 let servers = g?.Servers ?? Enumerable.Empty<WindowsServerEntry>()
                                 from server in servers
                                 where server != null
                                       && server.UseAuthentication
                                       && (string.IsNullOrEmpty(server.UserName)
                                           || string.IsNullOrEmpty(server.Password))
                                 select server).ToList();

            // Those servers are switched to no authentication, not left with incomplete
            // credentials.
            remoteServers.ForEach(server => server.UseAuthentication = false);

            // Null collection lists become empty first, so groups that the file loop below does
            // not reach still end up with a list.
            foreach (GroupConfiguration group in settingsModel.Groups)
            {
                if (group.PowerShellScriptCollections == null)
                {
                    group.PowerShellScriptCollections = new List<PowerShellScriptCollection>();
                }
            }

            // The version is set before the file is read. A missing legacy key therefore still
            // leaves the model at 4.2.
            settingsModel.Version = "4.2";

            // The raw file is read again here.
            JObject legacyJson = JObject.Parse(ReadFromSettingsFile());
            // "Groups" is preferred and "WindowsServers" is the fallback, which covers files from
            // before and after the 3.0 layout change.
            JToken hostsWithLogs = legacyJson["Groups"] ?? legacyJson["WindowsServers"];

            if (hostsWithLogs == null)
            {
                return;
            }

            // File entries are paired with model groups by index.
            int groupIndex = 0;

            foreach (JToken ws in hostsWithLogs)
            {
                // Surplus file entries are ignored once every model group has been paired.
                if (groupIndex >= settingsModel.Groups.Count)
                {
                    break;
                }

                // For every paired group the collections are replaced, not merged. A file entry
                // without a "PowerShells" array yields an empty list, which wipes the group's
                // existing collections.
                JArray powerShellTokens = ws["PowerShells"] as JArray;
                settingsModel.Groups[groupIndex].PowerShellScriptCollections = ConvertLegacyPowerShellsToCollections(powerShellTokens);
                groupIndex++;
            }

            // Ensure every group has at least an empty collection list
            while (groupIndex < settingsModel.Groups.Count)
            {
                // Groups beyond the file's entries keep their collections. Only null lists are
                // replaced.
                if (settingsModel.Groups[groupIndex].PowerShellScriptCollections == null)
                {
                    settingsModel.Groups[groupIndex].PowerShellScriptCollections = new List<PowerShellScriptCollection>();
                }
                groupIndex++;
            }
        }

        /// <summary>
        /// Walks the raw file's collections by group index and collection index. Each matching
        /// model collection gets default authentication if it has none, then its remote flag and
        /// address are taken from that collection's legacy scripts.
        /// </summary>
        private static void UpgradeFrom4_2To4_3(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "4.2", ignoreCase: true))
            {
                return;
            }

            settingsModel.Version = "4.3";

            // This step reads the raw file again, just like the 4.2 step.
            JObject legacyJson = JObject.Parse(ReadFromSettingsFile());
            JToken hostsWithLogs = legacyJson["Groups"] ?? legacyJson["WindowsServers"];

            if (hostsWithLogs == null)
            {
                return;
            }

            int groupIndex = 0;

            foreach (JToken ws in hostsWithLogs)
            {
                if (groupIndex >= settingsModel.Groups.Count)
                {
                    // This returns instead of breaking, because no work is left once the file has
                    // more entries than the model has groups.
                    return;
                }

                JArray scriptCollectionTokens = ws["PowerShellScriptCollections"] as JArray;

                if (scriptCollectionTokens != null)
                {
                    GroupConfiguration targetGroup = settingsModel.Groups[groupIndex];
                    List<PowerShellScriptCollection> targetCollections = targetGroup.PowerShellScriptCollections;
                    // Collections are paired by position within a group, just as groups are paired
                    // by position in the file.
                    int collectionIndex = 0;

                    foreach (JToken token in scriptCollectionTokens)
                    {
                        // A group without collections stops the inner loop, so its file
                        // collections are ignored.
                        if (targetCollections == null)
                        {
                            break;
                        }

                        // File collections beyond the model's count are ignored.
                        if (collectionIndex >= targetCollections.Count)
                        {
                            break;
                        }

                        PowerShellScriptCollection collection = targetCollections[collectionIndex];

                        if (collection.Authentication == null)
                        {
                            // Default authentication is created before the legacy settings are
                            // applied, so the remote update never works on a null.
                            collection.Authentication = PowerShellAuthentication.DefaultSettings();
                        }

                        PowerShellAuthentication authentication = collection.Authentication;
                        // A missing or non-array "PowerShells" becomes an empty sequence.
                        // ApplyLegacyRemoteSettings then returns early and the authentication
                        // keeps its current values.
                        IEnumerable<JToken> legacyScripts = token["PowerShells"] as JArray;
                        ApplyLegacyRemoteSettings(authentication, legacyScripts ?? Enumerable.Empty<JToken>());
                        collectionIndex++;
                    }
                }

                groupIndex++;
            }
        }

        /// <summary>
        /// Groups legacy scripts by their "UserName|Password" pair. Each group becomes one
        /// collection, in order of first appearance. Example: scripts A (u1/p), B (no credentials)
        /// and C (u1/p) give two collections. The first is "PowerShell Script Collection for
        /// Service Account u1" holding A and C. The second is "PowerShell Script Collection 1"
        /// holding B.
        /// </summary>
        internal static List<PowerShellScriptCollection> ConvertLegacyPowerShellsToCollections(JArray legacyPowerShells)
        {
            List<PowerShellScriptCollection> collections = new List<PowerShellScriptCollection>();

            // A null or empty array gives an empty list, never null.
            if (legacyPowerShells == null || legacyPowerShells.Count == 0)
            {
                return collections;
            }

            // The original index is kept with each token, so scripts can be put back in file order
            // after grouping.
            List<IGrouping<string, (JToken Token, int Index)>> grouped = legacyPowerShells
                .Select((token, index) => (Token: token, Index: index))
                .GroupBy(x => BuildLegacyAuthenticationKey(x.Token))
                .ToList();

            // Names are compared case-insensitively, so two names differing only in case count as
            // a clash.
            HashSet<string> usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The counter only advances for collections without a user name, so numbering covers
            // only those.
            int unnamedIndex = 1;

            foreach (IGrouping<string, (JToken Token, int Index)> grouping in grouped)
            {
                // The collection's credentials come from the group's first script. All scripts in
                // the group share the same key anyway.
                JToken firstToken = grouping.First().Token;
                PowerShellScriptCollection collection = new PowerShellScriptCollection
                {
                    Description = string.Empty,
                    Authentication = BuildAuthenticationFromLegacyToken(firstToken)
                };
                string userName = collection.Authentication?.UserName;
                string password = firstToken?["Password"]?.ToString();
                // A collection is enabled only when both its user name and its password are not
                // blank. A group without credentials is created disabled.
                collection.Enabled = !string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password);
                string baseName = string.IsNullOrWhiteSpace(userName)
                    ? $"PowerShell Script Collection {unnamedIndex++}"
                    : $"PowerShell Script Collection for Service Account {userName}";
                // A name that is already taken gets a numbered suffix.
                collection.Name = EnsureUniqueCollectionName(baseName, usedNames);
                // Each script is deserialized from its token. A null result is replaced by
                // PowerShellScript defaults, so the list holds no nulls.
                collection.PowerShells = grouping
                    .OrderBy(x => x.Index)
                    .Select(x => x.Token.ToObject<PowerShellScript>() ?? PowerShellScript.DefaultSettings())
                    .ToList();

                // The remote flag and address are derived from all scripts of the group, in file
                // order.
                ApplyLegacyRemoteSettings(collection.Authentication, grouping.OrderBy(x => x.Index).Select(x => x.Token));

                collections.Add(collection);
            }

            return collections;
        }

        /// <summary>
        /// A blank base name falls back to a fixed name. If the name is already used, suffixes are
        /// tried from 2 upward. Example: with "X" taken, the result is "X (2)", and the next clash
        /// gives "X (3)". Each returned name is recorded in usedNames.
        /// </summary>
        private static string EnsureUniqueCollectionName(string baseName, HashSet<string> usedNames)
        {
            string safeName = string.IsNullOrWhiteSpace(baseName) ? "PowerShell Script Collection" : baseName;

            if (usedNames.Add(safeName))
            {
                return safeName;
            }

            int suffix = 2;

            while (true)
            {
                string candidate = $"{safeName} ({suffix})";

                if (usedNames.Add(candidate))
                {
                    return candidate;
                }

                suffix++;
            }
        }

        /// <summary>
        /// The collection counts as remote if any script has IsRemote set to true. The address
        /// comes from the first such script, or from the first script when none is remote. Example:
        /// scripts [local at A, remote at B] give IsRemote true and Address B.
        /// </summary>
        private static void ApplyLegacyRemoteSettings(PowerShellAuthentication authentication, IEnumerable<JToken> scriptTokens)
        {
            // Null inputs leave the authentication unchanged.
            if (authentication == null || scriptTokens == null)
            {
                return;
            }

            // Null tokens are dropped before the first script is chosen as a fallback.
            List<JToken> scripts = scriptTokens.Where(t => t != null).ToList();

            if (scripts.Count == 0)
            {
                return;
            }

            JToken remoteToken = scripts.FirstOrDefault(t => t["IsRemote"] != null && t["IsRemote"].Value<bool>());
            JToken referenceToken = remoteToken ?? scripts[0];

            authentication.IsRemote = remoteToken != null;
            authentication.Address = referenceToken["Address"]?.ToString();
        }

        /// <summary>
        /// Only UserName and Password are copied into a fresh JSON object, which is then
        /// deserialized. Every other authentication field comes from the type's own defaults. A
        /// null token or a null result falls back to DefaultSettings.
        /// </summary>
        private static PowerShellAuthentication BuildAuthenticationFromLegacyToken(JToken scriptToken)
        {
            if (scriptToken == null)
            {
                return PowerShellAuthentication.DefaultSettings();
            }

            JObject authenticationJson = new JObject
            {
                ["UserName"] = scriptToken["UserName"],
                ["Password"] = scriptToken["Password"]
            };

            return authenticationJson.ToObject<PowerShellAuthentication>() ?? PowerShellAuthentication.DefaultSettings();
        }

        /// <summary>
        /// Missing values become empty strings. Example: user u1 with password p gives "u1|p", and
        /// a script with neither gives "|".
        /// </summary>
        private static string BuildLegacyAuthenticationKey(JToken scriptToken)
        {
            string userName = scriptToken?["UserName"]?.ToString() ?? string.Empty;
            string password = scriptToken?["Password"]?.ToString() ?? string.Empty;
            return userName + "|" + password;
        }

        /// <summary>
        /// Initializes certificate usage with secure defaults for new or upgraded configurations.
        /// </summary>
        private static void InitializeCertificateUsageDefaults(CertificateUsage certUsage)
        {
            // Initialize with secure defaults for new tighter validation settings
            if (certUsage.MinimumPrivateKeyLength == 0) certUsage.MinimumPrivateKeyLength = 2048;
            // A zero counts as not set. Only zero values are replaced, and any non-zero value from
            // the file is kept. Key sizes default to 2048 for RSA and private keys and to 256 for
            // ECC. The maximum SAN count defaults to 100.
            if (certUsage.MinimumRSAKeySize == 0) certUsage.MinimumRSAKeySize = 2048;
            if (certUsage.MinimumECCKeySize == 0) certUsage.MinimumECCKeySize = 256;
            if (certUsage.MaximumSANCount == 0) certUsage.MaximumSANCount = 100;

            // Previously we suggest to allow up to 10 duplicates (old default) but new secure default is 1..
            if (certUsage.MaxAllowedDuplicates == 0) certUsage.MaxAllowedDuplicates = 1;
            // Duplicates default to 1 and the OCSP timeout threshold to 5000.
            if (certUsage.OCSPTimeoutThresholdMs == 0) certUsage.OCSPTimeoutThresholdMs = 5000;

            // A missing list of specific certificates becomes an empty collection.
            if (certUsage.SpecificCertificate == null) certUsage.SpecificCertificate = [];
        }

        /// <summary>
        ///     Updates the event log clear settings from old configuration.
        /// </summary>
        /// <param name="ws">The token with old configuration.</param>
        /// <param name="group">The group configuration.</param>
        /// <param name="server">The windows server entry.</param>
        private static void UpdateEventLogClearSettingsFromOldConfig(JToken ws, GroupConfiguration group, WindowsServerEntry server)
        {
            // Each old option is matched to the group's event-log option by name. Options with a
            // non-blank ClearDateTime get one new clear setting for this server. Entries are
            // appended, so calling once per server adds one entry for each server.
            JToken options = ws["EventLogOptions"];

            if (options != null)
            {
                foreach (JToken oldEventLogOption in options)
                {
                    // Interpolating the token gives its string form, and a missing Name becomes an
                    // empty string. This needs group.EventLogOptions to be non-null.
                    EventLogOptions eventLogOption = group.EventLogOptions.FirstOrDefault(a => Strings.Compare(a.Name, $"{oldEventLogOption["Name"]}"));

                    if (eventLogOption == null)
                    {
                        continue;
                    }

                    if (eventLogOption.ClearSettings == null)
                    {
                        // The list is created even when the old entry carries no clear date.
                        eventLogOption.ClearSettings = [];
                    }

                    // The old value is stored as its text form. It is not parsed.
                    var oldClearDateTime = $"{oldEventLogOption["ClearDateTime"]}";

                    if (string.IsNullOrWhiteSpace(oldClearDateTime))
                    {
                        continue;
                    }

                    // A null server gives an empty Address.
                    eventLogOption.ClearSettings.Add(new EventLogClearSetting
                    {
                        ClearDateTime = oldClearDateTime,
                        Address = server?.Address ?? ""
                    });
                }
            }
        }

        /// <summary>
        ///     Updates or Creates a new CertificateUsage in a group.
        /// </summary>
        /// <param name="wso">The group.</param>
        private static void UpdateOrInitCertificateUsage(GroupConfiguration wso)
        {
            // Existing certificate usage keeps its stores and limits, but loses the current-user
            // display name and every other-user store. A group without one gets a fresh default.
            if (wso.CertificateUsage != null)
            {
                wso.CertificateUsage.CurrentUserDisplayName = string.Empty; // e.g: domain\user localAccount

                // Ensure other user certificate stores is initialized
                wso.CertificateUsage.StoreLocationOtherUsers = false;
                // Other users are cleared together with their store flag.
                wso.CertificateUsage.OtherUsers = [];
                return;
            }

            CreateNewCertificateUsageForWindowsServer(wso);
        }

        /// <summary>
        ///     Settings file, read from file path independently of user access.
        /// </summary>
        /// <returns>A <see cref="string" /> representing SettingsFile object serialized as string.</returns>
        /// <exception cref="InvalidOperationException">The system failed to read the settings file.</exception>
        protected static string ReadFromSettingsFile()
        {
            // The path comes from AppSettings on every call, so each caller parses the file as it
            // currently is on disk, not the in-memory model. A missing or empty key throws
            // InvalidOperationException.
            var settingsFile = ConfigurationManager.AppSettings["SettingsFile"]?.ToString();

            if (string.IsNullOrEmpty(settingsFile))
            {
                throw new InvalidOperationException("SettingsFile configuration value is not set or is null");
            }

            // The read runs on a task and the caller blocks until it finishes. Any exception from
            // File.ReadAllText reaches the caller.
            string contentJson = (Task.Run(() => File.ReadAllText(settingsFile))).ConfigureAwait(false)
                .GetAwaiter().GetResult();

            return contentJson;
        }

        private static void CreateNewCertificateUsageForWindowsServer(GroupConfiguration wso)
        {
            // A new certificate usage has an error threshold of 90, a warning threshold of 30 and
            // a date range of 30. Every store except AddressBook is checked, and only the
            // local-machine location is enabled.
            wso.CertificateUsage = new CertificateUsage
            {
                Enabled = true,
                ErrorTimeSpan = 90,
                WarningTimeSpan = 30,
                CertificateExpirationDateRange = 30,
                Description = string.Empty,
                SpecificCertificate = [], // Security incentive.
                OtherUsers = [],
                CurrentUserDisplayName = string.Empty,
                AddressBook = false, // Webserver Community - was true
                AuthRoot = true,
                CertificateAuthority = true,
                Disallowed = true,
                My = true,
                Root = true,
                TrustedPeople = true,
                TrustedPublisher = true,
                StoreLocationCurrentUser = false,   // Not available with WindowsAgent - >= 2.9
                StoreLocationLocalMachine = true,   // Explicit set to current behaviour
                StoreLocationOtherUsers = false     // Not available with WindowsAgent - >= 2.9
            };
        }
    }
}
