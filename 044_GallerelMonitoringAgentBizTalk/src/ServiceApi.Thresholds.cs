/*
 * Holds service API members for threshold editing and resource upkeep. EditThresholdInstances
 * reads the settings model and picks the per-application threshold list that matches the resource
 * name. It passes the matching entry, or null, to EditThreshold, which fills any gap from the
 * category-wide threshold and adds one item and the templates to the caller's collection.
 * GetSqlAgentJobNamesForEdit turns a health-check snapshot into select options and returns an
 * empty list on failure. RefreshChangedResource reloads the cached resource lists in
 * _sourceManager for the category an action touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;

using Collection = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection;
using Item = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item;

namespace Gallerel.MonitoringAgent.BizTalk
{
    /// <summary>
    /// Service API.
    /// </summary>
    public partial class ServiceApi : ServiceApiBase, IBizTalkContract
    {
        /// <summary>
        /// Gets a sorted, distinct list of SQL Agent job names for select options.
        /// </summary>
        private List<string> GetSqlAgentJobNamesForEdit()
        {
            // Helper construction and the snapshot call are both inside the try, so any failure
            // still lets the edit view render, just with no job options.
            try
            {
                IServiceSettings serviceSettings = _settings;
                // A ref argument needs a variable, so a local copy of the _settings reference is
                // passed. If the helper reassigns it, only the local changes and _settings stays
                // the same.
                var healthCheckHelper = new HealthCheckHelper(ref serviceSettings);
                var snapshot = healthCheckHelper.GetSqlAgentJobsSnapshot();

                // Example: "Backup", "backup", "  " and null give one entry, "Backup". Blank and
                // null names are dropped, and the case-insensitive Distinct keeps the first
                // spelling it sees before the case-insensitive sort.
                var jobNames = snapshot.Jobs
                    .Select(j => j.JobName)
                    .Where(n => !String.IsNullOrWhiteSpace(n))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                return jobNames;
            }
            catch (Exception exception)
            {
                // Only the exception message is logged and the exception argument is null, so no
                // stack trace is recorded.
                LogError($"Unable to enumerate SQL Agent job names for the edit view. {exception.Message}", null);

                return new List<string>();
            }
        }

        private ApiCollection EditThresholdInstances(string applicationName, Collection collection, string resourceName)
        {
            // Settings are read again on every call, so the form reflects the stored state rather
            // than a copy held by this class.
            var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

            // The four branches differ only in which category threshold and which specific list
            // they use. SingleOrDefault throws if two entries share the application name, and
            // Equals here is an ordinal, case-sensitive match.
            if (resourceName.Compare("Scheduled instance(s)"))
            {
                var instanceThreshold = settingsModel.ScheduledInstancesThreshold;

                var threshold = instanceThreshold.SpecificScheduledInstancesThreshold
                    .SingleOrDefault(s => s.ApplicationName.Equals(applicationName));

                return EditThreshold(applicationName, collection, settingsModel, instanceThreshold, threshold, resourceName);
            }

            if (resourceName.Compare("Retrying instance(s)"))
            {
                var instanceThreshold = settingsModel.RetryingInstancesThreshold;

                var threshold = instanceThreshold.SpecificRetryingInstancesThreshold
                    .SingleOrDefault(s => s.ApplicationName.Equals(applicationName));

                return EditThreshold(applicationName, collection, settingsModel, instanceThreshold, threshold, resourceName);
            }

            if (resourceName.Compare("Ready to run instance(s)"))
            {
                var instanceThreshold = settingsModel.ReadyToRunInstancesThreshold;

                var threshold = instanceThreshold.SpecificReadyToRunInstancesThreshold
                    .SingleOrDefault(s => s.ApplicationName.Equals(applicationName));

                return EditThreshold(applicationName, collection, settingsModel, instanceThreshold, threshold, resourceName);
            }

            if (resourceName.Compare("Dehydrated orchestration instance(s)"))
            {
                var instanceThreshold = settingsModel.DehydratedInstancesThreshold;

                var threshold = instanceThreshold.SpecificDehydratedInstancesThreshold
                    .SingleOrDefault(s => s.ApplicationName.Equals(applicationName));

                return EditThreshold(applicationName, collection, settingsModel, instanceThreshold, threshold, resourceName);
            }

            // Any other resource name throws instead of returning an error collection, so callers
            // must pass one of the four names above.
            throw new NotSupportedException($"Unsupported resource name '{resourceName}'.");
        }

        private ApiCollection EditThreshold(string applicationName, Collection collection, SettingsModel settingsModel, CountAndTimeSpanThreshold instanceThreshold, SpecificInstancesThreshold threshold, string resourceName)
        {
            // Sent to the view as IsNew, so the form can tell a stored entry from one built from
            // defaults.
            var newDefault = false;

            // The application is looked up first because its Description goes into the item data.
            var btsApplication = GetBizTalkApplication(applicationName);

            // With no stored entry, one is built in memory from the category-wide values and is
            // not saved here. Example: a category warning of 10 and error of 20 open the form
            // showing 10 and 20 with an empty description.
            if (threshold == null)
            {
                threshold = new SpecificInstancesThreshold()
                {
                    ApplicationName = applicationName,
                    WarningThreshold = instanceThreshold.WarningThreshold,
                    ErrorThreshold = instanceThreshold.ErrorThreshold,
                    WarningTimeSpan = instanceThreshold.WarningTimeSpan,
                    ErrorTimeSpan = instanceThreshold.ErrorTimeSpan,
                    Description = string.Empty,
                };

                newDefault = true;
            }

            // Exactly one item is appended, and any items the caller already put in the collection
            // are kept. The group name is fetched from the connector on each call.
            collection
                .Items
                .Add(new Item
                {
                    Data = new
                    {
                        BizTalkGroupName = _sourceManager.Connector.GetGroupInformation().FullName,
                        Title = $"{resourceName} threshold settings",
                        ResourceName = resourceName,
                        Application = applicationName,
                        JsApplication = ServiceInstance.ToJsString(applicationName),
                        Description = btsApplication.Description,
                        Environment = settingsModel.Environment,
                        Settings = new
                        {
                            threshold.Description,
                            threshold.WarningThreshold,
                            threshold.ErrorThreshold,
                            threshold.WarningTimeSpan,
                            threshold.ErrorTimeSpan,
                        },
                        IsNew = newDefault,
                    },
                });

            // Add correct template items.
            collection.Template = GetTemplates(new List<string>() { "_CommonScripts", "GenericInstancesEdit" });

            // The collection goes back with both the item and the templates set.
            return OkCollection(collection);
        }

        /// <summary>
        /// Refreshes a specific resource category synchronously after an action completes.
        /// This ensures creation workflows have up-to-date resource lists immediately.
        /// </summary>
        private void RefreshChangedResource(string categoryName)
        {
            try
            {
                // "Application" matches every branch except the host instance one. An application
                // action therefore reloads send ports, send port groups, receive locations and
                // orchestrations, in that order.
                if (categoryName.Compare("Send Port") || categoryName.Compare("Application"))
                {
                    _sourceManager.ResourcesUpdateSendPorts(_sourceManager.Connector.GetSendPortResources());
                    LogDebug("Synchronously refreshed Send Ports after action");
                }

                if (categoryName.Compare("Send Port Group") || categoryName.Compare("Application"))
                {
                    _sourceManager.ResourcesUpdateSendPortGroup(_sourceManager.Connector.SelectAllSendPortGroups());
                    LogDebug("Synchronously refreshed Send Port Groups after action");
                }

                // A receive port change reloads the receive location list, since no separate
                // receive port list is refreshed here.
                if (categoryName.Compare("Receive Location") || categoryName.Compare("Receive Port") || categoryName.Compare("Application"))
                {
                    _sourceManager.ResourcesUpdateReceiveLocation(_sourceManager.Connector.GetReceiveLocationResources());
                    LogDebug("Synchronously refreshed Receive Locations after action");
                }

                if (categoryName.Compare("Orchestration") || categoryName.Compare("Application"))
                {
                    _sourceManager.ResourcesUpdateOrchestration(_sourceManager.Connector.GetOrchestrationResources());
                    LogDebug("Synchronously refreshed Orchestrations after action");
                }

                if (categoryName.Compare("Host Instance"))
                {
                    // Host instances are refreshed by the background worker.
                    LogDebug("Host instance changed - will be refreshed by background worker");
                }
            }
            catch (Exception exception)
            {
                // The caller is not told of the failure, and any lists reloaded before the
                // exception stay updated, so a refresh can end up partly applied.
                LogError("Failed to synchronously refresh changed resource", exception);
            }
        }

        /// <summary>
        /// A static, internal entry point to the base settings read, so code without a ServiceApi
        /// instance can get the stored settings.
        /// </summary>
        internal static string ReadFromSettingsFileFromDisk()
        {
            return ReadFromSettingsFile();
        }
    }
}
