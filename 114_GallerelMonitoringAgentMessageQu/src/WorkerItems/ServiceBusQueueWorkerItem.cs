/*
 * Periodic work item that gathers Azure subscriptions and Service Bus namespaces for each enabled
 * Service Bus option and hands them to the shared SourceManager. Run walks each enabled option and
 * asks ServiceBusHelper for its subscriptions. For each enabled resource group it then fetches the
 * namespaces, keyed by option and group name. Failures are logged per resource group or per
 * option, so one failure does not stop the rest. Whatever was collected, even partial or empty, is
 * passed to SourceManager in the finally block, and an instance flag makes Run return at once
 * while a collection is in progress.
 */
using log4net;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.MessageQueue.Managers;
using Gallerel.MonitoringAgent.MessageQueue.Models;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using LazyCache;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;

namespace Gallerel.MonitoringAgent.MessageQueue.WorkerItems
{
    public class ServiceBusQueueWorkerItem : WorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger("ServiceBusQueueWorkerItem");
        internal readonly IAppCache _cache;
        private readonly ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;
        /// <summary>
        /// Set at the start of collection and cleared in the finally block; while it is true, Run
        /// returns without collecting.
        /// </summary>
        private bool _isRunning;

        internal ServiceBusQueueWorkerItem(
            ref SourceManager sourceManager,
            double interval,
            string currentUser,
            ref Libraries.Service.Contracts.IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            WorkItemName = "ServiceBusQueueWorkerItem";
            // The cast throws InvalidCastException unless the settings object is an
            // ExtendedServiceSettings.
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
            _cache = new CachingService();
        }

        protected override void Run()
        {
            // Created before the try so the finally block can pass them on, holding whatever was
            // gathered before any failure.
            var serviceBusList = new Dictionary<string, List<Libraries.Azure.Models.ServiceBus.Namespaces.Namespace>>();
            var subscriptions = new List<Subscription>();

            try
            {
                if (_isRunning) return;
                _isRunning = true;
                var stopwatch = new Stopwatch();
                /*
                 * Collect Service bus information
                 */

                stopwatch.Start();

                // With no options configured nothing is collected, and the finally block passes on
                // the two empty collections.
                if (_settings.ServiceBuses != null && _settings.ServiceBuses.Count > 0)
                {
                    var serviceBuses = _settings.ServiceBuses.Where(sb => sb.Enabled);
                    if (serviceBuses != null && serviceBuses.Count() > 0)
                    {
                        foreach (var sub in serviceBuses)
                        {
                            try
                            {
                                var af = ServiceBusHelper.GetAllSubscriptions(sub);

                                // An option with no subscriptions is skipped entirely, including
                                // all of its resource groups.
                                if (af == null || af.Count == 0) continue;

                                LogDebug($"GetAzureSubscription. SboName: {sub.Name}, {af.Count}");
                                subscriptions.AddRange(af);

                                var resourceGroups = sub.ResourceGroups.Where(rg => rg.Enabled);

                                foreach (var resourceGroup in resourceGroups)
                                {
                                    try
                                    {
                                        var bus = ServiceBusHelper.GetAllNamespaces(sub, resourceGroup.Name);

                                        // For option "prod" and group "rg1" the key is "prod/rg1";
                                        // a repeated pair makes Add throw ArgumentException, which
                                        // the general catch below logs.
                                        var key = $"{sub.Name}/{resourceGroup.Name}";
                                        serviceBusList.Add(key, bus);
                                    }
                                    catch (ApiResponseException apiResponseEx)
                                    {
                                        if (!string.IsNullOrWhiteSpace(apiResponseEx.Response?.Body)) LogError($"Body: {apiResponseEx.Response?.Body}");
                                        LogError($"There is a problem to list namespaces for Resource group: {resourceGroup.Name} in Subscription: {sub.Name}, Id: {sub.SubscriptionId}", apiResponseEx);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogError($"There is a problem to list namespaces for Resource group: {resourceGroup.Name} in Subscription: {sub.Name}, Id: {sub.SubscriptionId}", ex);
                                    }
                                }
                            }
                            catch (ApplicationException)
                            {
                                // An ApplicationException escaping this option is written only at
                                // debug level, and the loop moves on to the next option.
                                LogDebug("ApplicationException which is supposed to be already logged!");
                            }
                            catch (Exception ex)
                            {
                                LogError("Run failed for ServiceBus Queue WorkerItem.", ex);
                            }
                        }
                    }
                }

                /*
                 * Done collecting Service Bus
                 */

                LogDebug($"Time used to run ServiceBus Queue WorkerItem {stopwatch.Elapsed.TotalMilliseconds} ms");
                stopwatch.Stop();
                return;
            }
            catch (Exception e)
            {
                LogError("There is a problem with the Run for ServiceBusQueueWorkerItem", e);
            }
            finally
            {
                // Runs on every exit, including the early return, so SourceManager receives the
                // collections even when collection failed partway.
                _sourceManager.UpdateServiceBusQueueWorkerInformation(subscriptions, serviceBusList);

                _isRunning = false;
                LogDebug("Released the Updating and Running flag");
            }
        }

        #region Log related

        private static void LogDebug(string msg)
        {
            // Messages are written only while DebugFlag.DebugMode is true.
            if (DebugFlag.DebugMode) _log.Debug(msg);
        }

        #endregion
    }
}
