/*
 * Keeps one WindowsServerWorkerItem per active server in line with SourceManager's lists of
 * deleted, new and updated servers. Run is guarded by _isRunning. It stops and drops workers of
 * deleted servers, then starts workers for new servers that belong to a configured group, then
 * passes updated entries and their group to the existing workers. Servers are matched by
 * NameAddressComparer. Adding and deleting change both the worker dictionary and
 * SourceManager._activeWindowsServers, so the two stay in step.
 */
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.WindowsServer.WorkerItems;

public class WindowsServerCoordinatorWorkerItem : WorkItem
{
    /// <summary>
    /// Keyed by the entry found in _activeWindowsServers after it is added; deletion and update
    /// find their key with the comparer.
    /// </summary>
    private readonly Dictionary<WindowsServerEntry, WindowsServerWorkerItem> _windowsServerWorkerItems;
    private readonly ExtendedServiceSettings _settings;
    private readonly SourceManager _sourceManager;
    private bool _isRunning;

    /// <summary>
    /// Hands out the live dictionary, so callers see and share its later changes.
    /// </summary>
    internal Dictionary<WindowsServerEntry, WindowsServerWorkerItem> WorkerItems => _windowsServerWorkerItems;

    internal WindowsServerCoordinatorWorkerItem(
        ref SourceManager sourceManager,
        double interval,
        string currentUser,
        ref IServiceSettings settings)
        : base(interval, currentUser, ref settings)
    {
        WorkItemName = nameof(WindowsServerCoordinatorWorkerItem);
        _sourceManager = sourceManager;
        _settings = (ExtendedServiceSettings)settings;
        _windowsServerWorkerItems = new Dictionary<WindowsServerEntry, WindowsServerWorkerItem>();
    }

    protected void LogDebug(string msg)
    {
        if (DebugFlag.DebugMode)
        {
            Log(msg);
        }
    }

    /// <summary>
    /// Finds the group configuration for a given server name.
    /// </summary>
    /// <param name="serverName">The name of the server to find the group for.</param>
    /// <returns>The <see cref="GroupConfiguration"/> containing the server, or null if not found.</returns>
    private GroupConfiguration? FindGroupByServerName(string serverName)
    {
        // Groups are searched in settings order, so a name listed in several groups resolves to
        // the first. Null groups and groups without servers are skipped, and the name match is
        // ordinal and case-sensitive.
        foreach (var group in _settings.Groups)
        {
            if (group?.Servers != null)
            {
                for (var i = 0; i < group.Servers.Count; i++)
                {
                    if (string.Equals(group.Servers[i].Name, serverName, StringComparison.Ordinal))
                    {
                        return group;
                    }
                }
            }
        }

        return null;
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
            UpdateWindowsServerWorkerItems();
        }
        catch (Exception ex)
        {
            LogError("Cannot manage Windows Server threads", ex);
        }
        finally
        {
            _isRunning = false;
        }
    }

    private void UpdateWindowsServerWorkerItems()
    {
        var nameAddressComparer = new NameAddressComparer();

        // Updates run last, so a worker created earlier in this pass can already be found by the
        // Single lookup.
        DeleteWorkerItems(nameAddressComparer);
        AddWorkerItems(nameAddressComparer);
        UpdateWorkerItems(nameAddressComparer);
    }

    private void UpdateWorkerItems(NameAddressComparer nameAddressComparer)
    {
        var updatedWindowsServers = _sourceManager.GetUpdatedWindowsServersAndReset();
        if (updatedWindowsServers != null)
        {
            foreach (var windowsServer in updatedWindowsServers)
            {
                try
                {
                    // Single throws when no worker matches, or when more than one does. The catch
                    // logs that server and moves on to the rest of the list.
                    var windowsServerWorkerItem = _windowsServerWorkerItems.Single(kvp => nameAddressComparer.Equals(kvp.Key, windowsServer));
                    var group = FindGroupByServerName(windowsServer.Name);
                    windowsServerWorkerItem.Value.UpdateWindowsServer(group, windowsServer);
                }
                catch (Exception ex)
                {
                    LogError($"Failed to update worker for Windows Server '{windowsServer?.Name ?? "Unknown"}' (Address: {windowsServer?.Address ?? "Unknown"}). Worker may not exist in collection or update failed.", ex);
                }
            }
        }
    }

    private void AddWorkerItems(NameAddressComparer nameAddressComparer)
    {
        var newWindowsServers = _sourceManager.GetNewWindowsServers();
        if (newWindowsServers != null)
        {
            foreach (var windowsServer in newWindowsServers)
            {
                // A server in no group gets no worker and is not added to the active list.
                var group = FindGroupByServerName(windowsServer.Name);
                if (group == null)
                {
                    Log($"Windows Server '{windowsServer.Name}' belongs to no group; no worker is started.");
                    continue;
                }

                // The entry is added first and then looked up by name and address. If another
                // match is already active, Single throws and the error ends this Run before
                // RemoveFromNewWindowsServers is called.
                _sourceManager._activeWindowsServers.Add(windowsServer);
                var newWindowsServer = _sourceManager._activeWindowsServers.Single(s => nameAddressComparer.Equals(s, windowsServer));

                newWindowsServer.IsUpdating = true;
                // PollingInterval is read in seconds and converted to milliseconds for the worker.
                // The local is needed because the constructor takes its settings by ref.
                IServiceSettings servSettings = _settings;
                // group is dereferenced here; a server that belongs to no group was skipped above.
                var workItem = new WindowsServerWorkerItem(ref group, ref newWindowsServer, TimeHelper.SecondsToMilliseconds(group.PollingInterval), CurrentUser, ref servSettings);

                _windowsServerWorkerItems.Add(newWindowsServer, workItem);
                // The worker is registered with the controller and the dictionary before it is
                // started.
                workItemController.AddWorkItem(workItem, false);
                LogDebug("Start new Worker");
                workItem.Start(true);
            }

            // The whole fetched list is passed back, including servers skipped for having no
            // group.
            _sourceManager.RemoveFromNewWindowsServers(newWindowsServers);
        }
    }

    private void DeleteWorkerItems(NameAddressComparer namedAddressComparer)
    {
        var deletedWindowsServers = _sourceManager.GetDeletedWindowsServers();
        if (deletedWindowsServers != null)
        {
            foreach (var windowsServer in deletedWindowsServers)
            {
                // Several matches make Single below throw. No match just skips the server.
                var workerItems = _windowsServerWorkerItems.Where(wrw => namedAddressComparer.Equals(wrw.Key, windowsServer)).ToList();
                if (workerItems is not null && workerItems.Count > 0)
                {
                    var windowsServerWorkItem = workerItems.Single();
                    // The worker is stopped before it is removed from the dictionary and the
                    // controller.
                    windowsServerWorkItem.Value.Stop();
                    _ = _windowsServerWorkerItems.Remove(windowsServerWorkItem.Key);
                    workItemController.RemoveWorkItem(windowsServerWorkItem.Value);
                    // This removal uses the deleted entry itself, not the comparer.
                    _ = _sourceManager._activeWindowsServers.Remove(windowsServer);
                }
            }

            // The fetched list is passed back whether or not a worker was found for each server.
            _sourceManager.RemoveFromDeletedWindowsServers(deletedWindowsServers);
        }
    }
}
