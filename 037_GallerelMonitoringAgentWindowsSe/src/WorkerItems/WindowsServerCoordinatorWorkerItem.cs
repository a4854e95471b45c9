/*
 * Keeps one WindowsServerWorkerItem running per monitored server. On each Run it drains the
 * deleted, new and updated server batches from SourceManager and applies them in that order. Each
 * worker is held both in a local dictionary keyed by its WindowsServerEntry and in the base
 * class's workItemController, and the add and delete paths keep the two in step. Servers are
 * matched by name and address through NameAddressComparer. A change that fails is handed back
 * through the matching Requeue method for a later Run, and entries SourceManager declines to
 * activate or deactivate are logged as obsolete and skipped.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Snapshots;
using Gallerel.Libraries.Common.Time;
using System.Linq;

namespace Gallerel.MonitoringAgent.WindowsServer.WorkerItems;

public class WindowsServerCoordinatorWorkerItem : WorkItem
{
    private readonly Dictionary<WindowsServerEntry, WindowsServerWorkerItem> _windowsServerWorkerItems;

    /// <summary>
    /// Returns the live dictionary, not a copy, so callers see the same collection this class
    /// changes.
    /// </summary>
    internal Dictionary<WindowsServerEntry, WindowsServerWorkerItem> WorkerItems => _windowsServerWorkerItems;
    private readonly ExtendedServiceSettings _settings;
    private readonly SourceManager _sourceManager;
    private bool _isRunning;

    internal WindowsServerCoordinatorWorkerItem(ref SourceManager sourceManager, 
        double interval, string currentUser, ref IServiceSettings settings)
        : base(interval, currentUser, ref settings)
    {
        WorkItemName = "WindowsServerCoordinatorWorkerItem";
        _sourceManager = sourceManager;
        _settings = (ExtendedServiceSettings)settings;

        _windowsServerWorkerItems = new Dictionary<WindowsServerEntry, WindowsServerWorkerItem>();
    }

    protected void LogDebug(string msg)
    {
        if (DebugFlag.DebugMode)
            Log(msg, LogLevel.Debug);
    }

    /// <summary>
    /// Returns the first group, in settings order, that lists a server with exactly this name,
    /// compared case-sensitively. Null groups and groups without a server list are passed over, and
    /// null is returned when nothing matches.
    /// </summary>
    private GroupConfiguration FindGroupByServerName(string serverName)
    {
        foreach (var group in _settings.Groups)
        {
            if (group?.Servers == null)
            {
                continue;
            }

            for (int i = 0; i < group.Servers.Count; i++)
            {
                if (string.Equals(group.Servers[i].Name, serverName, StringComparison.Ordinal))
                {
                    return group;
                }
            }
        }

        return null;
    }

    protected override void Run()
    {
        lock (_windowsServerWorkerItems)
        {
            if (_isRunning) return;

            _isRunning = true;
        }

        try
        {
            // 检查是否有服务器列表更新（添加/删除）
            UpdateWindowsServerWorkerItems();
        }
        catch (Exception ex)
        {
            LogError($"Cannot manage Windows Server threads", ex);
        }
        finally
        {
            _isRunning = false;
        }
    }

    private void UpdateWindowsServerWorkerItems()
    {
        // 检查服务器列表是否有变化（通过比较名称和地址）
        var nameAddressComparer = new NameAddressComparer();
        // Updates run after additions, so an update for a server added earlier in this same pass
        // already finds its worker.
        DeleteWorkerItems(nameAddressComparer);
        
        AddWorkerItems();
        UpdateWorkerItems(nameAddressComparer);
    }

    private void UpdateWorkerItems(NameAddressComparer nameAddressComparer)
    {
        ServerConfigurationBatch updatedBatch = _sourceManager.TakeUpdatedWindowsServers();

        foreach (var windowsServer in updatedBatch.Servers)
        {
            // 找到对应的 worker 实例并更新其 WindowsServer 引用
            try
            {
                // Single throws when no worker or more than one matches by name and address, which
                // sends this server to the catch like any failed update.
                var worker = _windowsServerWorkerItems
                    .Single(kvp => nameAddressComparer.Equals(kvp.Key, windowsServer));
                
                // 找到该服务器所属的组
                GroupConfiguration fullGroup = FindGroupByServerName(windowsServer.Name);

                worker.Value.UpdateWindowsServer(fullGroup, windowsServer, updatedBatch.ConfigurationRevision);
            }
            catch (Exception ex)
            {
                // Requeued with the batch's revision, so the retry on a later Run keeps the same
                // configuration revision.
                _sourceManager.RequeueUpdatedWindowsServer(windowsServer, updatedBatch.ConfigurationRevision);
                LogError($"Failed to update worker for Windows Server '{windowsServer?.Name ?? "Unknown"}' (Address: {windowsServer?.Address ?? "Unknown"}). Worker may not exist in collection or update failed.", ex);
            }
        }
    }

    private void AddWorkerItems()
    {
        ServerConfigurationBatch newBatch = _sourceManager.TakeNewWindowsServers();

        foreach (var windowsServer in newBatch.Servers)
        {
            // On success SourceManager returns the managed entry and its group, which replace the
            // batch entry from here on.
            if (!_sourceManager.TryActivateNewWindowsServer(
                    windowsServer,
                    newBatch.ConfigurationRevision,
                    out WindowsServerEntry managedServer,
                    out GroupConfiguration group))
            {
                LogDebug($"Skipped obsolete new server '{windowsServer?.Name ?? "Unknown"}' ({windowsServer?.Address ?? "Unknown"}) from configuration revision {newBatch.ConfigurationRevision}.");
                continue;
            }

            WindowsServerWorkerItem createdWorker = null;

            try
            {
                managedServer.IsUpdating = true;

                IServiceSettings settings = _settings;
                // The group's PollingInterval, passed through TimeHelper.SecondsToMilliseconds,
                // becomes the worker's run interval.
                createdWorker = new WindowsServerWorkerItem(ref group, ref managedServer, _sourceManager, newBatch.ConfigurationRevision,
                    TimeHelper.SecondsToMilliseconds(group.PollingInterval), CurrentUser, ref settings);
                
                // Registered in the dictionary and the controller before Start, so the catch can
                // undo whichever of these steps already happened.
                _windowsServerWorkerItems.Add(managedServer, createdWorker);
                workItemController.AddWorkItem(createdWorker, false);
                LogDebug("Start new Worker");
                createdWorker.Start(runInstantOnStart: true);
            }
            catch (Exception ex)
            {
                // Rollback stops the worker and drops it from the dictionary and the controller;
                // the stop and the controller removal each have their own try, so one failure does
                // not block the rest. If the constructor threw, createdWorker is still null and
                // only the requeue happens.
                try
                {
                    createdWorker?.Stop();
                }
                catch (Exception stopEx)
                {
                    LogError($"Failed to stop partially registered worker for Windows Server '{managedServer?.Name ?? "Unknown"}' (Address: {managedServer?.Address ?? "Unknown"}).", stopEx);
                }

                if (createdWorker != null)
                {
                    _windowsServerWorkerItems.Remove(managedServer);
                    try
                    {
                        workItemController.RemoveWorkItem(createdWorker);
                    }
                    catch (Exception removeEx)
                    {
                        LogError($"Failed to remove partially registered worker for Windows Server '{managedServer?.Name ?? "Unknown"}' (Address: {managedServer?.Address ?? "Unknown"}).", removeEx);
                    }
                }

                // Requeued without a revision, unlike a failed update.
                _sourceManager.RequeueNewWindowsServer(managedServer);
                LogError($"Failed to add worker for Windows Server '{managedServer?.Name ?? "Unknown"}' (Address: {managedServer?.Address ?? "Unknown"}). The configuration was queued for retry.", ex);
            }
        }
    }

    private void DeleteWorkerItems(NameAddressComparer namedAddressComparer)
    {
        ServerConfigurationBatch deletedBatch = _sourceManager.TakeDeletedWindowsServers();

        foreach (var windowsServer in deletedBatch.Servers)
        {
            if (!_sourceManager.TryDeactivateWindowsServer(
                    windowsServer,
                    deletedBatch.ConfigurationRevision,
                    out WindowsServerEntry managedServer))
            {
                LogDebug($"Skipped obsolete deleted server '{windowsServer?.Name ?? "Unknown"}' ({windowsServer?.Address ?? "Unknown"}) from configuration revision {deletedBatch.ConfigurationRevision}.");
                continue;
            }

            // Falls back to the batch entry when no managed entry comes back, so the lookup, the
            // snapshot removal and the retry still have a key.
            var serverKey = managedServer ?? windowsServer;

            try
            {
                var workers = _windowsServerWorkerItems.Where(worker => namedAddressComparer.Equals(worker.Key, serverKey)).ToList();

                // With no matching worker only the snapshot is removed. With exactly one, it is
                // stopped, then dropped from the dictionary, then from the controller. With more
                // than one, Single throws and the catch removes them all.
                if (workers.Count > 0)
                {
                    var worker = workers.Single();
                    worker.Value.Stop();
                    _windowsServerWorkerItems.Remove(worker.Key);
                    workItemController.RemoveWorkItem(worker.Value);
                }

                _sourceManager.RemoveServerSnapshot(serverKey);
            }
            catch (Exception ex)
            {
                // Removes every worker matching the server even when stopping or unregistering one
                // fails, then requeues the deletion for a later Run.
                foreach (var worker in _windowsServerWorkerItems.Where(worker => namedAddressComparer.Equals(worker.Key, serverKey)).ToList())
                {
                    try
                    {
                        worker.Value.Stop();
                    }
                    catch (Exception stopEx)
                    {
                        LogError($"Failed to stop worker while recovering deletion for Windows Server '{serverKey?.Name ?? "Unknown"}' (Address: {serverKey?.Address ?? "Unknown"}).", stopEx);
                    }

                    _windowsServerWorkerItems.Remove(worker.Key);
                    try
                    {
                        workItemController.RemoveWorkItem(worker.Value);
                    }
                    catch (Exception removeEx)
                    {
                        LogError($"Failed to remove worker while recovering deletion for Windows Server '{serverKey?.Name ?? "Unknown"}' (Address: {serverKey?.Address ?? "Unknown"}).", removeEx);
                    }
                }

                _sourceManager.RequeueDeletedWindowsServer(serverKey);
                LogError($"Failed to delete worker for Windows Server '{serverKey?.Name ?? "Unknown"}' (Address: {serverKey?.Address ?? "Unknown"}). The configuration was queued for retry.", ex);
            }
        }
    }
}
