/*
 * Keeps one Event Hub connection running for one configuration entry. Each scheduled Run checks
 * that the log API answers and, if no helper exists yet, creates an AzureEventHubHelper and starts
 * its connection. The helper field is the only state shared by Run, the state-change handler and
 * CleanUpResources. A failed run clears the helper so that the next run builds a new one. A stop
 * request, from the base class event or from CleanUpResources, stops the helper synchronously and
 * clears it.
 */
using Azure.Messaging.EventHubs.Processor;
using Gallerel.LogAgent.PickupService.Helpers;
using Gallerel.Libraries.Models.Generic.Diagnostics;

using System;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Interfaces;
using Gallerel.LogAgent.PickupService.Models.Settings;
using static Gallerel.Libraries.Service.WorkItems.Base.WorkItem;

namespace Gallerel.LogAgent.PickupService.WorkItems
{
    /// <summary>
    /// AzureEventHubPickupWorkItem
    /// </summary>
    public class AzureEventHubPickupWorkItem : AsyncBasePickupWorkItem, IPickupServiceCleaner
    {
        private readonly AzureEventHubConfiguration _azureEventHubConfiguration = null;
        /// <summary>
        /// Not readonly because Run passes it by ref to the helper constructor, and C# allows
        /// passing a readonly field by ref only inside a constructor.
        /// </summary>
        private ExtendedServiceSettings _settings = null;
        private readonly int _index;

        /// <summary>
        /// EventProcessor
        /// </summary>
        private AzureEventHubHelper _helper;

        internal AzureEventHubPickupWorkItem(
            double interval,
            string currentUser,
            AzureEventHubConfiguration configuration,
            ref IServiceSettings settings,
            int _index)
       : base(interval, currentUser, ref settings)
        {
            // The parameter has the same name as the field, so "this." is what makes the
            // assignment reach the field.
            this._index = _index;
            // For example, index 2 gives the name "AzureEventHubPickupWorkItem_[2]", which tags
            // every log and console line of this instance.
            WorkItemName = $"AzureEventHubPickupWorkItem_[{_index}]";
            // The cast throws InvalidCastException if the settings object is not an
            // ExtendedServiceSettings, so construction fails instead of the first run.
            _settings = (ExtendedServiceSettings)settings;
            _azureEventHubConfiguration = configuration;

            // Handles state changes from the base work item so that a stop request tears down the
            // connection.
            OnStateChangeRequested += AzureEventHubPickupWorkItem_OnStateChangeRequested;
        }

        /// <summary>
        /// Writes through the base Log only when EnableDebugOutput is set; otherwise the message is
        /// dropped.
        /// </summary>
        private void LogDebug(string msg)
        {
            if (_settings.EnableDebugOutput)
            {
                Log(msg);
            }
        }

        /// <summary>
        /// Run
        /// </summary>
        protected override void Run()
        {
            try
            {
                if (_settings.IsUserInteractive)
                    Console.WriteLine(WorkItemName + " - Start Run");

                LogDebug($"Executing Run to get the event hub helper started for WorkItem: [{this.WorkItemName}], Helper exists: {_helper != null}, Event hub name: {_azureEventHubConfiguration.EventHubName}");

                // When the API check returns false, no helper is created and the run only writes
                // its start and end output.
                if (CheckIfLogApiAlive(_azureEventHubConfiguration.UseConfigurationDatabase, _azureEventHubConfiguration.LogAPI))
                {
                    if (_helper == null)
                    {
                        // The helper is created only when none exists; later runs that find it set do nothing,
                        // so a live connection is never replaced while it exists.
                        _helper = new AzureEventHubHelper(ref _settings, _azureEventHubConfiguration, CurrentUser);
                        // The start task is not awaited; only a fault already recorded when the
                        // call returns is rethrown into the catch below.
                        var tt = _helper.TryToStartConnectionAsync();

                        if (tt.IsFaulted)
                            throw tt.Exception;

                        LogDebug("Started New eventHub connection. EventHub name: '" + _azureEventHubConfiguration.EventHubName + "', StorageContainerName: " + _azureEventHubConfiguration.StorageContainerName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Remove helper for each try to recover this helper object after exception for some reason. Could the object be dirty?
                _helper = null;

                var msg = WorkItemName + " - There is a problem in the run to connect with the event hub " + _azureEventHubConfiguration.EventHubName + ". Error: " + ex.Message;
                LogError(msg, ex);

                if (_settings.IsUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteLine(msg, ConsoleColor.Red);
            }
            finally
            {
                if (_settings.IsUserInteractive)
                    Console.WriteLine($"End Azure Event Hub run [{_index}]");

                LogDebug(WorkItemName + " - End Azure Event Hub run");
            }
        }

        /// <summary>
        /// CleanUpResources
        /// </summary>
        public void CleanUpResources()
        {
            // Goes through the same handler with StopRequested, so cleanup stops and clears the
            // helper exactly as a state change would.
            AzureEventHubPickupWorkItem_OnStateChangeRequested(WorkItemState.StopRequested);
        }

        private void AzureEventHubPickupWorkItem_OnStateChangeRequested(WorkItemState workItemState)
        {
            LogDebug($"OnStateChangeRequested for AzureEventHubPickupWorkItem {WorkItemName}. WorkItemState: {workItemState}");
            if (_settings.IsUserInteractive)
                Console.WriteLine($"OnStateChangeRequested for AzureEventHubPickupWorkItem {WorkItemName}. WorkItemState: {workItemState}");

            // Both StopRequested and Stopped lead here; the null check makes a second call do
            // nothing once the helper is cleared.
            if (workItemState == WorkItemState.StopRequested || workItemState == WorkItemState.Stopped)
            {
                if (_helper != null)
                {
                    // Blocks until the helper has stopped; the field is cleared only after Stop
                    // returns, so an exception from Stop leaves the helper set.
                    _helper.Stop().GetAwaiter().GetResult();
                    _helper = null;
                }
            }
        }
    }
}
