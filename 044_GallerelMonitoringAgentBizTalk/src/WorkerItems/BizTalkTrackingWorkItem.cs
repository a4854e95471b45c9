/*
 * Brings BizTalk tracking options on receive ports, send ports and orchestrations in line with
 * configured tracking settings. Run, an override of the WorkItem base, executes five steps in a
 * fixed order. Each step lists its ports or orchestrations through the source manager's connector,
 * opens its own BtsCatalogExplorer on the configured connection string, and sets the tracking
 * value wherever it differs. It audits each change when auditing is on and saves the catalog once
 * at the end if anything changed. Each step catches and logs its own errors, so a failure in one
 * does not stop the later ones.
 */
using log4net;
using Microsoft.BizTalk.ExplorerOM;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.TrackingSettings;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    /// <summary>
    /// The source manager and settings held here are shared by all five steps; CurrentUser from the
    /// base class is the user recorded in every audit entry.
    /// </summary>
    public class BizTalkTrackingWorkItem : WorkItem
    {
        /// <summary>
        /// Used only for errors that escape Run itself; errors inside the steps go through the base
        /// class LogError instead.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - BizTalk (BizTalkTrackingWorkItem)");
        private readonly SourceManager _sourceManager;
        /// <summary>
        /// Set for the length of one Run so that a call arriving while a pass is still in progress
        /// returns at once instead of starting a second pass.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Every step casts this to ExtendedServiceSettings to read the tracking section; if the
        /// object is another type, the cast throws and that step's catch logs it.
        /// </summary>
        private readonly IServiceSettings _settings;

        /// <summary>
        /// Both settings and source manager are stored as references to the caller's objects, so
        /// later changes to them are seen on the next Run.
        /// </summary>
        internal BizTalkTrackingWorkItem(ref SourceManager sourceManager, double interval, string currentUser,
            ref IServiceSettings settings) :
                base(interval, currentUser, ref settings)
        {
            _settings = settings;
            _sourceManager = sourceManager;
            WorkItemName = "BizTalkTrackingWorkItem";
        }

        protected override void Run()
        {
            // Returns early rather than waiting, so an overlapping call is simply skipped, not
            // queued.
            if (_isRunning)
                return;

            _isRunning = true;
            var traceId = Guid.NewGuid();
            // Every log line written inside this block carries the new GUID, which ties together
            // all messages of one pass; leaving the using pops it again.
            using (log4net.NDC.Push(traceId.ToString()))
            {

                // Each step restarts this watch when it finishes, so the elapsed time logged in
                // the catch covers only the work since the last completed step.
                var sw = new Stopwatch();
                sw.Start();

                try
                {
                    // With no applications loaded, none of the port or orchestration lookups below
                    // could resolve an application name, so the whole pass is skipped.
                    if (_sourceManager._applications != null && _sourceManager._applications.Count > 0)
                    {
                        // Receive ports are handled before orchestrations and send ports; each
                        // step opens and saves its own catalog explorer, so an earlier step's
                        // changes are already saved when the next begins.
                        SetOneWayReceivePortsTracking(sw);
                        SetTwoWayReceivePortsTracking(sw);
                        SetOrchestrationTracking(sw);
                        SetOneWaySendPortsTracking(sw);
                        SetTwoWaySendPortsTracking(sw);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("There is a problem with the Worker Item: " + WorkItemName + ". " + TimeSpans.ToReadableString(sw.Elapsed), ex);
                }
                finally
                {
                    // Resetting in finally means an exception cannot leave the flag stuck and
                    // block every later pass.
                    _isRunning = false;         
                }
            }
        }

        /// <summary>
        /// Writes nothing unless the global debug mode is on, so the progress messages below cost
        /// nothing in normal runs.
        /// </summary>
        protected void LogDebug(string msg)
        {
            if (!DebugFlag.DebugMode)
                return;

            Log(msg, LogLevel.Debug);
        }

        #region Local Methods

        private void SetOneWayReceivePortsTracking(Stopwatch sw)
        {
            try
            {
                // false selects one-way receive ports; the two-way step below asks for the others.
                var receivePorts = _sourceManager.Connector.SelectReceivePorts(false);

                // All three must hold: the section is enabled, it has at least one setting, and at
                // least one port was found; a null port list also fails the pattern and skips the
                // step.
                if (((ExtendedServiceSettings)_settings).Tracking.OneWayReceivePorts.Enabled && ((ExtendedServiceSettings)_settings).Tracking.OneWayReceivePorts.Settings.Count > 0 &&
                    receivePorts is { Count: > 0 })
                {
                    LogDebug("Disabling tracking for all matching One-Way Receive Ports... ");

                    // Changes made through this explorer stay in memory until SaveChanges;
                    // disposing it without saving, as happens when an exception is thrown, leaves
                    // the catalog unchanged.
                    using var exp = new BtsCatalogExplorer
                    {
                        ConnectionString = _settings.ConnectionString
                    };

                    var save = false; // Set save true in case of changes.

                    // Only check enabled One-Way Receive Port Tracking Settings.
                    foreach (var sett in ((ExtendedServiceSettings)_settings).Tracking.OneWayReceivePorts.Settings.Where(r => r.Enabled).ToList())
                    {
                        // This query is lazy and is evaluated again for each port; a setting with
                        // no enabled filters matches no port.
                        var enabledFilters = sett.Filters.Where(f => f.Enabled);

                        // Only check matching One-Way Receive Ports.
                        foreach (var receivePort in receivePorts.Where(r => enabledFilters.Any(f => Regex.IsMatch(r.Name, f.Filter))))
                        {
                            // Ports whose application id is not among the loaded applications are
                            // skipped here.
                            if (_sourceManager._applications.TryGetValue(receivePort.ApplicationId, out var application))
                            {
                                var btsResource = SourceManager.GetBtsReceivePortFromResource(exp, receivePort.Name, application.Name);

                                // Set Tracking Settings
                                var tracking = 0;

                                // Each option adds one bit value, and the sum is cast to
                                // TrackingTypes. Example: AfterReceivePipeline plus
                                // TrackPropertiesBeforeReceivePipeline gives 2 + 16 = 18, and no
                                // options at all gives 0.
                                if (sett.AfterReceivePipeline) tracking = 2;
                                if (sett.BeforeReceivePipeline) tracking += 1;
                                if (sett.TrackPropertiesAfterReceivePipeline) tracking += 32;
                                if (sett.TrackPropertiesBeforeReceivePipeline) tracking += 16;

                                // A port not found in the catalog, or one that already has exactly
                                // this value, is left alone, so it is neither audited nor counted
                                // as a change.
                                if (btsResource == null || (int)btsResource.Tracking == tracking)
                                    continue;

                                btsResource.Tracking = (TrackingTypes)tracking;

                                // The audit entry records the new value as the enum's text, after
                                // assignment.
                                if (((ExtendedServiceSettings)_settings).AuditIsEnabled)
                                    _sourceManager.Connector.Audit(receivePort.Name, "Receive Port", application.Name, $"Tracking: {btsResource.Tracking}",
                                        CurrentUser);

                                save = true;
                            }
                        }
                    }

                    // SaveChanges runs at most once per step, covering every port changed above.
                    if (save)
                        exp.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogError("There is a problem applying the Automatic One-Way Receive Ports Tracking", ex);
            }
            // Runs whether or not the step failed, starting the timing of the next step.
            sw.Restart();
        }

        private void SetTwoWayReceivePortsTracking(Stopwatch sw)
        {
            try
            {
                // true selects two-way receive ports, which have both a receive and a send side to
                // track.
                var receivePorts = _sourceManager.Connector.SelectReceivePorts(isTwoWay: true);

                if (((ExtendedServiceSettings)_settings).Tracking.TwoWayReceivePorts.Enabled && ((ExtendedServiceSettings)_settings).Tracking.TwoWayReceivePorts.Settings.Count > 0 &&
                    receivePorts is { Count: > 0 })
                {
                    LogDebug("Disabling tracking for all matching Two-Way Receive Ports... ");

                    using var exp = new BtsCatalogExplorer
                    {
                        ConnectionString = _settings.ConnectionString
                    };

                    var save = false; // Set save true in case of changes.

                    // Only check enabled Two-Way Receive Port Tracking Settings.
                    foreach (var sett in ((ExtendedServiceSettings)_settings).Tracking.TwoWayReceivePorts.Settings.Where(r => r.Enabled).ToList())
                    {
                        var enabledFilters = sett.Filters.Where(f => f.Enabled);

                        // Only check matching Two-Way Receive Ports.
                        foreach (var receivePort in receivePorts.Where(r => enabledFilters.Any(f => Regex.IsMatch(r.Name, f.Filter))))
                        {
                            // Unlike the one-way step, the application is read by indexer here; if
                            // that lookup throws, the catch logs it and nothing from this step is
                            // saved.
                            var application = _sourceManager._applications[receivePort.ApplicationId];

                            var btsResource = SourceManager.GetBtsReceivePortFromResource(exp, receivePort.Name, application.Name);

                            // Set Tracking Settings
                            var btsTracking = 0;

                            if (sett.AfterReceivePipeline) btsTracking = 2;
                            if (sett.BeforeReceivePipeline) btsTracking += 1;
                            if (sett.TrackPropertiesAfterReceivePipeline) btsTracking += 32;
                            if (sett.TrackPropertiesBeforeReceivePipeline) btsTracking += 16;

                            // The send-side bits are added to the receive-side ones. Example:
                            // BeforeReceivePipeline plus AfterSendPipeline plus
                            // TrackPropertiesBeforeSendPipeline gives 1 + 8 + 64 = 73.
                            if (sett.BeforeSendPipeline) btsTracking += 4;
                            if (sett.AfterSendPipeline) btsTracking += 8;
                            if (sett.TrackPropertiesAfterSendPipeline) btsTracking += 128;
                            if (sett.TrackPropertiesBeforeSendPipeline) btsTracking += 64;

                            // Same rule as the receive-only case: a missing port or an identical
                            // value means no change, no audit and no save for this port.
                            if (btsResource == null || (int)btsResource.Tracking == btsTracking)
                                continue;

                            btsResource.Tracking = (TrackingTypes)btsTracking;

                            if (((ExtendedServiceSettings)_settings).AuditIsEnabled)
                                _sourceManager.Connector.Audit(receivePort.Name, "Receive Port", application.Name, $"Tracking: {btsResource.Tracking}",
                                    CurrentUser);

                            save = true;
                        }
                    }

                    if (save)
                        exp.SaveChanges();

                }
            }
            catch (Exception ex)
            {
                LogError("There is a problem applying the Automatic Two-Way Receive Ports Tracking", ex);
            }
            sw.Restart();
        }

        private void SetOrchestrationTracking(Stopwatch sw)
        {
            try
            {
                var orchestrations = _sourceManager.Connector.GetOrchestrationResources();

                // Orchestrations use a single switch rather than filtered settings: when it is on,
                // every orchestration found has its tracking turned off.
                if (((ExtendedServiceSettings)_settings).Tracking.DisableOrchestrationTracking && orchestrations is { Count: > 0 })
                {
                    LogDebug("Disabling tracking for all Orchestrations... ");

                    using var exp = new BtsCatalogExplorer {ConnectionString = _settings.ConnectionString};

                    var save = false;

                    foreach (var orchestration in orchestrations)
                    {
                        var application = _sourceManager._applications[orchestration.ApplicationId];

                        var btsSchedule = _sourceManager.GetBtsOrchestrationFromResource(exp, orchestration.Name, application.Name);
                        // Orchestrations already at None are skipped, so a pass after the first
                        // changes nothing and saves nothing.
                        if (btsSchedule == null || btsSchedule.Tracking == OrchestrationTrackingTypes.None)
                            continue;

                        btsSchedule.Tracking = OrchestrationTrackingTypes.None;

                        // The audit text here is always Tracking: None, since it is written after
                        // the assignment above.
                        if (((ExtendedServiceSettings)_settings).AuditIsEnabled)
                            _sourceManager.Connector.Audit(orchestration.Name, "Orchestration", application.Name, $"Tracking: {btsSchedule.Tracking}", CurrentUser);

                        save = true;
                    }

                    if (save)
                        exp.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogError("There is a problem disabling the Orchestration Tracking", ex);
            }
            sw.Restart();
        }

        private void SetOneWaySendPortsTracking(Stopwatch sw)
        {
            try
            {
                // false selects one-way send ports; only send-side bits are applied to them.
                var sendPorts = _sourceManager.Connector.SelectSendPorts(isTwoWay: false);

                if (((ExtendedServiceSettings)_settings).Tracking.OneWaySendPorts.Enabled && ((ExtendedServiceSettings)_settings).Tracking.OneWaySendPorts.Settings.Count > 0 &&
                    sendPorts is { Count: > 0 })
                {
                    LogDebug("Disabling tracking for all matching One-Way Send Ports... ");

                    using var exp = new BtsCatalogExplorer
                    {
                        ConnectionString = _settings.ConnectionString
                    };

                    var save = false; // Set save true in case of changes.

                    // Only check enabled One-Way Send Port Tracking Settings.
                    foreach (var sett in ((ExtendedServiceSettings)_settings).Tracking.OneWaySendPorts.Settings.Where(r => r.Enabled).ToList())
                    {
                        var enabledFilters = sett.Filters.Where(f => f.Enabled);

                        // Only check matching One-Way Send Ports.
                        foreach (var sendPort in sendPorts.Where(r => enabledFilters.Any(f => Regex.IsMatch(r.Name, f.Filter))))
                        {
                            // Send ports whose application is not loaded are skipped, as in the
                            // one-way receive step.
                            if (_sourceManager._applications.TryGetValue(sendPort.ApplicationId, out var application))
                            {
                                var btsResource = SourceManager.GetBtsSendPortFromResource(exp, sendPort.Name, application.Name);

                                // Set Tracking Settings
                                var tracking = 0;

                                // Example: AfterSendPipeline plus TrackPropertiesAfterSendPipeline
                                // gives 8 + 128 = 136.
                                if (sett.AfterSendPipeline) tracking = 8;
                                if (sett.BeforeSendPipeline) tracking += 4;
                                if (sett.TrackPropertiesAfterSendPipeline) tracking += 128;
                                if (sett.TrackPropertiesBeforeSendPipeline) tracking += 64;

                                if (btsResource == null || (int)btsResource.Tracking == tracking)
                                    continue;

                                btsResource.Tracking = (TrackingTypes)tracking;

                                if (((ExtendedServiceSettings)_settings).AuditIsEnabled)
                                    _sourceManager.Connector.Audit(sendPort.Name, "Send Port", application.Name, $"Tracking: {btsResource.Tracking}",
                                        CurrentUser);

                                save = true;
                            }
                        }
                    }

                    if (save)
                        exp.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogError("There is a problem applying the Automatic One-Way Send Ports Tracking", ex);
            }

            sw.Restart();
        }

        private void SetTwoWaySendPortsTracking(Stopwatch sw)
        {
            try
            {
                var sendPorts = _sourceManager.Connector.SelectSendPorts(isTwoWay: true);

                if (((ExtendedServiceSettings)_settings).Tracking.TwoWaySendPorts.Enabled && ((ExtendedServiceSettings)_settings).Tracking.TwoWaySendPorts.Settings.Count > 0 &&
                    sendPorts is { Count: > 0 })
                {
                    LogDebug("Disabling tracking for all matching Two-Way Send Ports... ");

                    using var exp = new BtsCatalogExplorer
                    {
                        ConnectionString = _settings.ConnectionString
                    };

                    var save = false; // Set save true in case of changes.

                    // Only check enabled Two-Way Send Port Tracking Settings.
                    foreach (var sett in ((ExtendedServiceSettings)_settings).Tracking.TwoWaySendPorts.Settings.Where(r => r.Enabled).ToList())
                    {
                        var enabledFilters = sett.Filters.Where(f => f.Enabled);

                        // Only check matching Two-Way Send Ports.
                        foreach (var sendPort in sendPorts.Where(r => enabledFilters.Any(f => Regex.IsMatch(r.Name, f.Filter))))
                        {
                            // Read by indexer as in the two-way receive step, so a failed lookup
                            // ends this step through the catch.
                            var application = _sourceManager._applications[sendPort.ApplicationId];

                            var btsResource = SourceManager.GetBtsSendPortFromResource(exp, sendPort.Name, application.Name);

                            // Set Tracking Settings
                            var btsTracking = 0;

                            // Receive-side and send-side options are both summed, with the same
                            // bit values as the two-way receive step, so both sides of a two-way
                            // send port can be tracked.
                            if (sett.AfterReceivePipeline) btsTracking = 2;
                            if (sett.BeforeReceivePipeline) btsTracking += 1;
                            if (sett.TrackPropertiesAfterReceivePipeline) btsTracking += 32;
                            if (sett.TrackPropertiesBeforeReceivePipeline) btsTracking += 16;

                            if (sett.BeforeSendPipeline) btsTracking += 4;
                            if (sett.AfterSendPipeline) btsTracking += 8;
                            if (sett.TrackPropertiesAfterSendPipeline) btsTracking += 128;
                            if (sett.TrackPropertiesBeforeSendPipeline) btsTracking += 64;

                            if (btsResource == null || (int)btsResource.Tracking == btsTracking)
                                continue;

                            btsResource.Tracking = (TrackingTypes)btsTracking;

                            if (((ExtendedServiceSettings)_settings).AuditIsEnabled)
                                _sourceManager.Connector.Audit(sendPort.Name, "Send Port", application.Name, $"Tracking: {btsResource.Tracking}",
                                    CurrentUser);

                            save = true;
                        }
                    }

                    // Once all settings and matching ports are processed, any changes are written
                    // in a single save.
                    if (save)
                        exp.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogError("There is a problem applying the Automatic Two-Way Send Ports Tracking", ex);
            }
            // This is the last step, so the restart only matters if an error then escapes to Run's
            // catch.
            sw.Restart();
        }

        #endregion
    }
}
