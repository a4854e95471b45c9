/*
 * Decides which PowerShell scripts in an incoming settings model need security review, loads,
 * exports and imports the agent settings, and builds the cached remote-configuration collection.
 * FindPowerShellSecuritySensitiveChanges walks incoming groups, then collections, then scripts,
 * matching each to its current counterpart by Guid text. It then uses the comparison helpers below
 * to decide whether a script is new, has a changed body or user actions, or runs against a changed
 * remote target. GetCollectionConfiguration reads the settings file only when the cache has no
 * entry, sorts groups and their sections, and stores the serialized settings with a schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Flurl.Http;
using log4net;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IActionsWindowsServer, IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog, IActionsNetwork, IActionsPowerShell, IActionsCpu, IActionsMemory, IActionsDisk, IActionsPing, IActionsCertificate, IActionsIis, IActionsDiagnostics
    {
        /// <summary>
        /// Only scripts that are enabled along with their collection and group are reported.
        /// Scripts or actions that are removed or disabled never produce an entry, because the
        /// loops run over the incoming side only.
        /// </summary>
        private static List<PowerShellSecurityChange> FindPowerShellSecuritySensitiveChanges(SettingsModel currentSettingsModel, SettingsModel incomingSettingsModel)
        {
            var securityChanges = new List<PowerShellSecurityChange>();

            // With no incoming groups the result is empty, even if the current model had enabled
            // scripts.
            if (incomingSettingsModel?.Groups == null)
                return securityChanges;

            // Keys are Guid strings compared case-insensitively, and a null Guid becomes the empty
            // key. Duplicate keys collapse to the first item, so every null-Guid group matches the
            // first null-Guid current group.
            var currentGroupsByGuid = (currentSettingsModel?.Groups ?? new List<GroupConfiguration>())
                .Where(g => g != null)
                .GroupBy(g => g.Guid?.ToString() ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            foreach (var incomingGroup in incomingSettingsModel.Groups.Where(g => g != null))
            {
                currentGroupsByGuid.TryGetValue(incomingGroup.Guid?.ToString() ?? string.Empty, out var currentGroup);

                var currentCollectionsByGuid = (currentGroup?.PowerShellScriptCollections ?? new List<PowerShellScriptCollection>())
                    .Where(c => c != null)
                    .GroupBy(c => c.Guid?.ToString() ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

                foreach (var incomingCollection in (incomingGroup.PowerShellScriptCollections ?? new List<PowerShellScriptCollection>()).Where(c => c != null))
                {
                    currentCollectionsByGuid.TryGetValue(incomingCollection.Guid?.ToString() ?? string.Empty, out var currentCollection);
                    // A collection that did not exist before has no target to compare, so this is
                    // false. Its scripts are still reported, because the missing currentCollection
                    // makes them count as new.
                    var isCollectionTargetModified = currentCollection != null
                        && IsCollectionRemoteTargetModified(currentCollection.Authentication, incomingCollection.Authentication);

                    var currentScriptsByGuid = (currentCollection?.PowerShells ?? new List<PowerShellScript>())
                        .Where(ps => ps != null)
                        .GroupBy(ps => ps.Guid?.ToString() ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

                    foreach (var incomingScript in (incomingCollection.PowerShells ?? new List<PowerShellScript>()).Where(ps => ps != null))
                    {
                        var scriptExistedBefore = currentScriptsByGuid.TryGetValue(incomingScript.Guid?.ToString() ?? string.Empty, out var currentScript);
                        // The lookup happens before this check, but a disabled script is skipped
                        // whatever changed in it.
                        if (!incomingGroup.Enabled || !incomingCollection.Enabled || !incomingScript.Enabled)
                            continue;

                        // A script counts as new when it was absent, or when it or any parent was
                        // not enabled before. For example, a group switched from disabled to
                        // enabled with unchanged scripts reports every script as new.
                        var scriptIsNew = !scriptExistedBefore || currentGroup?.Enabled != true || currentCollection?.Enabled != true || currentScript?.Enabled != true;
                        var scriptIsModified = scriptExistedBefore && IsPowerShellScriptModified(currentScript, incomingScript);
                        var executionGateChanged = isCollectionTargetModified;

                        if (!scriptIsNew && !scriptIsModified && !executionGateChanged)
                            continue;

                        // The body is flagged for new scripts, for scripts whose collection target
                        // changed, and for scripts whose text differs. A change only to user
                        // actions leaves this false and lists the action names instead.
                        var scriptBodyModified = scriptIsNew || executionGateChanged || (scriptExistedBefore && IsScriptBodyModified(currentScript, incomingScript));
                        // New scripts get an empty action-name list because the whole script is
                        // already flagged through ScriptItselfChanged.
                        var modifiedUserActionNames = scriptIsNew || !scriptExistedBefore
                            ? new List<string>()
                            : GetModifiedUserActionNames(currentScript, incomingScript);

                        securityChanges.Add(new PowerShellSecurityChange
                        {
                            GroupName = incomingGroup.Name,
                            CollectionName = incomingCollection.Name,
                            ScriptName = incomingScript.DisplayName,
                            ScriptItselfChanged = scriptBodyModified,
                            ModifiedUserActionNames = modifiedUserActionNames,
                            NewCollection = incomingCollection,
                            NewScript = incomingScript
                        });
                    }
                }
            }

            return securityChanges;
        }

        /// <summary>
        /// The cheaper body comparison runs first, and the action-set comparison runs only when the
        /// text is identical.
        /// </summary>
        private static bool IsPowerShellScriptModified(PowerShellScript currentScript, PowerShellScript incomingScript)
        {
            if (IsScriptBodyModified(currentScript, incomingScript))
                return true;

            return IsUserActionSetModified(currentScript?.UserActions, incomingScript?.UserActions);
        }

        private static bool IsScriptBodyModified(PowerShellScript currentScript, PowerShellScript incomingScript)
        {
            // A null script or null text counts as empty. Ordinal comparison means any change in
            // case or whitespace counts as a modification.
            return !string.Equals(currentScript?.Script ?? string.Empty, incomingScript?.Script ?? string.Empty, StringComparison.Ordinal);
        }

        /// <summary>
        /// Only the IsRemote flag and Address are compared, and Address ignores case, so "HOST1"
        /// and "host1" match. Other authentication fields do not make a target count as modified.
        /// </summary>
        private static bool IsCollectionRemoteTargetModified(PowerShellAuthentication current, PowerShellAuthentication incoming)
        {
            if ((current?.IsRemote ?? false) != (incoming?.IsRemote ?? false))
                return true;

            if (!string.Equals(current?.Address ?? string.Empty, incoming?.Address ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Lists display names of incoming actions that are new by Guid, whose script text differs,
        /// or that went from disabled to enabled. Going from enabled to disabled is not listed.
        /// </summary>
        private static List<string> GetModifiedUserActionNames(PowerShellScript currentScript, PowerShellScript incomingScript)
        {
            var modifiedActions = new List<string>();
            var currentActions = currentScript?.UserActions ?? new List<PowerShellScriptAction>();
            var incomingActions = incomingScript?.UserActions ?? new List<PowerShellScriptAction>();

            var currentActionsByGuid = currentActions
                .Where(a => a != null)
                .GroupBy(a => a.Guid?.ToString() ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            foreach (var incomingAction in incomingActions.Where(a => a != null))
            {
                var guidKey = incomingAction.Guid?.ToString() ?? string.Empty;
                if (!currentActionsByGuid.TryGetValue(guidKey, out var currentAction))
                {
                    modifiedActions.Add(incomingAction.DisplayName);
                    continue;
                }

                if (!string.Equals(currentAction.Script ?? string.Empty, incomingAction.Script ?? string.Empty, StringComparison.Ordinal)
                    || (!currentAction.Enabled && incomingAction.Enabled))
                {
                    modifiedActions.Add(incomingAction.DisplayName);
                }
            }

            return modifiedActions;
        }

        /// <summary>
        /// Uses the same per-action rules as GetModifiedUserActionNames, but returns true at the
        /// first difference.
        /// </summary>
        private static bool IsUserActionSetModified(List<PowerShellScriptAction> currentActions, List<PowerShellScriptAction> incomingActions)
        {
            var current = currentActions ?? new List<PowerShellScriptAction>();
            var incoming = incomingActions ?? new List<PowerShellScriptAction>();

            // The count check catches removed actions that the loop over incoming actions cannot
            // see. For example, 3 current actions and 2 incoming ones return true at once. Null
            // entries are included in both counts.
            if (current.Count != incoming.Count)
                return true;

            var currentActionsByGuid = current
                .Where(a => a != null)
                .GroupBy(a => a.Guid?.ToString() ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            foreach (var incomingAction in incoming.Where(a => a != null))
            {
                var guidKey = incomingAction.Guid?.ToString() ?? string.Empty;
                // With equal counts, an incoming Guid missing from the current set means an action
                // was replaced.
                if (!currentActionsByGuid.TryGetValue(guidKey, out var currentAction))
                    return true;

                if (!string.Equals(currentAction.Script ?? string.Empty, incomingAction.Script ?? string.Empty, StringComparison.Ordinal)
                    || (!currentAction.Enabled && incomingAction.Enabled))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A collection with no Authentication counts as re-entered. A password marked WasProtected
        /// or carrying an EncryptedValue counts as not re-entered. Otherwise the result is true
        /// only when a non-blank plain Value is present.
        /// </summary>
        private static bool HasCollectionPasswordBeenReentered(PowerShellScriptCollection collection)
        {
            if (collection?.Authentication == null)
                return true;

            var protectedPassword = collection.Authentication.Password;
            if (protectedPassword != null)
            {
                if (protectedPassword.WasProtected || !string.IsNullOrEmpty(protectedPassword.EncryptedValue))
                    return false;
            }

            return !string.IsNullOrWhiteSpace(protectedPassword?.Value);
        }

        /// <summary>
        /// Loads settings from file
        /// </summary>
        public static SettingsModel LoadSettings()
        {
            // The raw file contents pass through Core.RefreshToLatestVersion before they are
            // returned, so callers get the refreshed model.
            return Core.RefreshToLatestVersion(ReadFromSettingsFileJson<SettingsModel>());
        }

        /// <summary>
        /// Export and import both delegate to the generic base methods with SettingsModel as the
        /// type argument.
        /// </summary>
        public override ApiCollection ExportConfiguration()
        {
            return base.ExportConfiguration<SettingsModel>();
        }

        public override ApiCollection ImportConfiguration(string settings)
        {
            return base.ImportConfiguration<SettingsModel>(settings);
        }

        /// <summary>
        /// Gets the Monitor Agent Configuration
        /// </summary>
        private Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection GetCollectionConfiguration()
        {
            // Looks up the entry under _configurationCacheKey. On a hit, the stored
            // RemoteConfiguration is returned without reading the settings file again.
            var _cache = new Cache();

            var configuration = (RemoteConfiguration)_cache.Get(_configurationCacheKey);

            if (configuration == null)
            {
                configuration = new RemoteConfiguration();

                var settings = (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());

                if (settings.Groups != null && settings.Groups.Count > 0)
                {
                    if (settings.Groups.Count > 1)
                    {
                        // Groups are ordered by Name with string.CompareTo. A single group is left
                        // as is.
                        settings.Groups.Sort(delegate (GroupConfiguration a, GroupConfiguration b)
                        {
                            return a.Name.CompareTo(b.Name);
                        });
                    }

                    // Each group's own sections are then sorted in place through
                    // SortGroupConfiguration.
                    foreach (var windowsServer in settings.Groups)
                    {
                        SortGroupConfiguration(windowsServer);
                    }
                }

                // Settings are serialized without indentation using
                // ProtectedStringConverterSettings.ProtectedStringUnchanged, and the schema from
                // RemoteConfigJsonHelper is stored next to them.
                configuration.Settings = SettingsToJson(settings, Formatting.None, ProtectedStringConverterSettings.ProtectedStringUnchanged);
                configuration.Schema = RemoteConfigJsonHelper.GetSchema();

                // The entry is kept for _settings.DefaultCacheTime. Until it expires, changes to
                // the settings file do not show up in this result.
                _cache.Add(_configurationCacheKey, configuration, CachePriority.Default, _settings.DefaultCacheTime);
            }

            // The configuration is returned wrapped as a single-item OK collection.
            return CreateCollection_SingleOk(configuration);
        }

        /// <summary>
        /// Sorts the group configuration.
        /// </summary>
        /// <param name="windowsServer">The windowsServer.</param>
        private static void SortGroupConfiguration(GroupConfiguration windowsServer)
        {
            // Calls each section sorter in a fixed order, and each one receives the same group
            // object.
            SortCertificates(windowsServer);
            SortEventLogs(windowsServer);
            SortFreeDiskSpecifics(windowsServer);
            SortPingOptions(windowsServer);
            SortPowerShells(windowsServer);
            SortServers(windowsServer);
            SortWindowsScheduledTasks(windowsServer);
            SortWindowsServiceFilters(windowsServer);
        }
    }
}
