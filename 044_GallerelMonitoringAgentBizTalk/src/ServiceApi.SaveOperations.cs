/*
 * Reports per-status counts of message box service instances and saves monitoring configuration
 * for a REST API. InstanceInformationOverview loads every service instance through InstanceHelper,
 * narrows them to one application unless the category is "Group", tallies each status and pairs
 * the counts with thresholds from _settings. The settings writers read the JSON settings model,
 * change one section and hand the whole model to SaveSettingsAndClearCache. The catalog writers
 * open a BtsCatalogExplorer on the configured connection string, change the artefact the category
 * picks, save, audit when auditing is enabled and invalidate the source cache. Failures are logged
 * through LogFailure and returned as a 500 response.
 */
using Microsoft.BizTalk.ExplorerOM;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.BizTalk
{
    /// <summary>
    /// REST-API Service
    /// </summary>
    public partial class ServiceApi : Gallerel.Libraries.Service.ServiceApiBase, 
        IBizTalkContract, 
        IMonitorAgentService_Metrics_DynamicValues
    {
        /// <summary>
        /// Retrieves an overview of service instances for a BizTalk application.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="applicationName">The name of the BizTalk application.</param>
        /// <returns>An ApiCollection containing the instance information overview.</returns>
        public ApiCollection InstanceInformationOverview(string resourceName, string categoryName, string applicationName)
        {
            // Any exception below, from fetching instances to building the response, becomes a
            // logged 500 response instead of propagating to the caller.
            try
            {
                // The settings object is cast to the service-settings contract and held in a local
                // so it can be passed by ref; InstanceHelper can reassign only this local, not the
                // _settings field.
                var connector = (Gallerel.Libraries.Service.Contracts.IServiceSettings)this._settings;

                // One helper serves both branches below and is built per request from the current
                // settings and source manager.
                var instance = new InstanceHelper(ref connector, _sourceManager);

                var InstancesActive = 0;
                var InstancesDehydrated = 0;
                var InstancesRetrying = 0;
                var InstancesReady = 0;
                var InstancesScheduled = 0;
                var InstancesSuspendedResumable = 0;
                var InstancesSuspendedNonResumable = 0;

                List<Microsoft.BizTalk.Operations.MessageBoxServiceInstance> serviceInstances;

                // Category "Group" counts every instance in the message box without filtering. Any
                // other category keeps only instances whose Application matches applicationName
                // through Strings.Compare. Both branches fetch the same full list, so the category
                // only decides whether the filter runs.
                if (Strings.Compare(categoryName, "Group"))
                {
                    // Retrieve all instances for extra performance
                    serviceInstances = instance.GetAllServiceInstancesList();
                }
                else
                {
                    // Filtering only runs on a non-empty list; a null or empty result is left as
                    // returned.
                    serviceInstances = instance.GetAllServiceInstancesList();

                    // Filter out Applications into the right one.
                    if (serviceInstances != null && serviceInstances.Count > 0)
                        serviceInstances = serviceInstances.Where(s => Strings.Compare(applicationName, s.Application)).ToList();
                }

                // Each status is counted in a separate pass over the same list, so the cost grows
                // with the number of statuses times the number of instances.
                InstancesActive = serviceInstances.Count(msi => msi.InstanceStatus == Microsoft.BizTalk.Operations.InstanceStatus.Active);
                // Dehydrated instances are split by service class: orchestrations count as
                // dehydrated here, while any other class counts as retrying on the next line.
                // Example: 3 dehydrated orchestrations and 2 dehydrated instances of another class
                // give dehydratedOrchestrationCount 3 and retryingCount 2.
                InstancesDehydrated = serviceInstances.Count(i => i.InstanceStatus == Microsoft.BizTalk.Operations.InstanceStatus.Dehydrated && i.Class == Microsoft.BizTalk.Operations.ServiceClass.Orchestration);
                InstancesRetrying = serviceInstances.Count(msi => msi.InstanceStatus == Microsoft.BizTalk.Operations.InstanceStatus.Dehydrated && !(msi.Class == Microsoft.BizTalk.Operations.ServiceClass.Orchestration));
                InstancesReady = serviceInstances.Count(msi => msi.InstanceStatus == Microsoft.BizTalk.Operations.InstanceStatus.ReadyToRun);
                // This status is matched by its integer value rather than by a named
                // InstanceStatus member, so the cast to int is needed for the comparison; the
                // result feeds scheduledInstancesCount.
                InstancesScheduled = serviceInstances.Count(msi => (int)msi.InstanceStatus == 256);
                InstancesSuspendedResumable = serviceInstances.Count(msi => msi.InstanceStatus == Microsoft.BizTalk.Operations.InstanceStatus.Suspended);
                InstancesSuspendedNonResumable = serviceInstances.Count(msi => msi.InstanceStatus == Microsoft.BizTalk.Operations.InstanceStatus.SuspendedNotResumable);


                // The response holds a single item with an anonymous object whose property names
                // become the keys of the returned data, each count placed next to its threshold
                // from _settings.
                var collection = new Collection()
                {
                    Items = new List<Item>()
                    {
                      new Item()
                      {
                          // Name echoes applicationName even for the Group category, and
                          // suspendedNonResumableCount is the only count sent without a threshold.
                          Data = new
                          {
                              Name = applicationName,

                              activeInstancesCount = InstancesActive,
                              activeInstancesThreshold = _settings.ActiveInstancesThreshold,

                              dehydratedOrchestrationCount = InstancesDehydrated,
                              dehydratedOrchestrationThreshold = _settings.DehydratedInstancesThreshold,

                              retryingCount = InstancesRetrying,
                              retryingThreshold = _settings.RetryingInstancesThreshold,

                              readyToRunCount = InstancesReady,
                              readyToRunThreshold = _settings.ReadyToRunInstancesThreshold,

                              scheduledInstancesCount = InstancesScheduled,
                              scheduledInstancesThreshold = _settings.ScheduledInstancesThreshold,

                              suspendedResumableCount = InstancesSuspendedResumable,
                              suspendedResumableThreshold = _settings.SuspendedInstancesThreshold,
                             
                              suspendedNonResumableCount = InstancesSuspendedNonResumable,
                          }
                      }
                    },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "InstanceInformationOverview" })
                };

                return Response_Ok(collection);
            }
            catch (Exception e)
            {
                // LogFailure both logs the exception and returns the text used as the 500 message;
                // the ExecutedActionMessage below only carries that text and is not itself
                // returned.
                string errorMessage = LogFailure($"Failed to retrieve BizTalk Group instances Overview '{resourceName}'", e);

                var status = new ExecutedActionMessage()
                {
                    Message = errorMessage,
                    StatusOk = false
                };

                // The 500 response carries the logged message, so the caller sees the same text as
                // the log.
                return Response_InternalServerError("500", "Exception", status.Message, null);
            }
        }

        /// <summary>
        /// Saves the per-resource alerting thresholds (count + grace time) for resources that support them.
        /// </summary>
        /// <param name="resourceName">The name of the resource to save thresholds for (e.g., "Spool count" or "Tracking Data count").</param>
        /// <param name="categoryName">The category name associated with the resource.</param>
        /// <param name="applicationName">The BizTalk application name.</param>
        /// <param name="data">JSON string representing the threshold configuration.</param>
        /// <returns>An ApiCollection indicating success or failure.</returns>
        public ApiCollection SaveThresholds(string resourceName, string categoryName, string applicationName, string data)
        {
            // Status starts as successful and is only changed on a failure path; a successful save
            // returns this empty collection.
            var collection = new Collection() { Items = new List<Item>() };
            var status = new ExecutedActionMessage() { StatusOk = true };

            // Stays null when data is null or empty and also when the JSON is the literal null;
            // all of these lead to the parse-error branch.
            CountWithGraceTimeThreshold thresholdConfiguration = null;

            try
            {

                if (!string.IsNullOrEmpty(data))
                {
                    thresholdConfiguration = JsonConvert.DeserializeObject<CountWithGraceTimeThreshold>(data);
                }

                if (thresholdConfiguration != null)
                {
                    // Settings are read fresh from the settings file on every call, so the save
                    // below writes back the whole model with only the chosen threshold fields
                    // changed.
                    var settings = ReadFromSettingsFileJson<Gallerel.MonitoringAgent.BizTalk.Models.SettingsModel>();

                    // Update the appropriate threshold based on resource name
                    if (resourceName == "Spool count")
                    {
                        // All four values are copied as received, so both count thresholds and
                        // both grace times are replaced together, each with whatever the
                        // deserialised object holds for it.
                        settings.HealthCheckConfiguration.Spool.ErrorThreshold = thresholdConfiguration.ErrorThreshold;
                        settings.HealthCheckConfiguration.Spool.WarningThreshold = thresholdConfiguration.WarningThreshold;
                        settings.HealthCheckConfiguration.Spool.ErrorGraceTime = thresholdConfiguration.ErrorGraceTime;
                        settings.HealthCheckConfiguration.Spool.WarningGraceTime = thresholdConfiguration.WarningGraceTime;
                    }
                    else if (resourceName == "Tracking Data count")
                    {
                        // These are the same four fields as in the spool branch, written to the
                        // tracking-data section instead.
                        settings.HealthCheckConfiguration.TrackingData.ErrorThreshold = thresholdConfiguration.ErrorThreshold;
                        settings.HealthCheckConfiguration.TrackingData.WarningThreshold = thresholdConfiguration.WarningThreshold;
                        settings.HealthCheckConfiguration.TrackingData.ErrorGraceTime = thresholdConfiguration.ErrorGraceTime;
                        settings.HealthCheckConfiguration.TrackingData.WarningGraceTime = thresholdConfiguration.WarningGraceTime;
                    }

                    // Reached for any resource name: names other than the exact, case-sensitive
                    // "Spool count" and "Tracking Data count" save the settings unchanged and
                    // still report success.
                    SaveSettingsAndClearCache(settings);

                    return Response_Ok(collection);
                }
                else
                {
                    // Reached when data was empty or deserialised to null; the message embeds the
                    // raw data so the log shows what was received.
                    string errorMessage = $"There is a problem parsing data: '{data}' for Resource: '{resourceName}'";
                    
                    // No exception is passed, because this path is a parse result rather than a
                    // thrown error.
                    base.LogError(errorMessage, null);

                    status.Message = errorMessage ?? "";
                    status.StatusOk = false;
                }
            }
            catch (Exception exception)
            {
                status.Message = LogFailure($"There is a problem to Save the Tracking settings for Resource '{resourceName}'", exception);
                status.StatusOk = false;

                return Response_InternalServerError("500", "Exception", status.Message, null);
            }

            // Only the parse-error branch falls through to here, so the "Failed to save" response
            // carries the message built above.
            return Response_InternalServerError("500", "Failed to save", status.Message, null);
        }

        /// <summary>
        /// Saves the SQL Agent Jobs monitoring configuration including Enabled state and per-job-name overrides.
        /// </summary>
        /// <param name="resourceName">The resource name (typically "SQL Agent Jobs").</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="applicationName">The BizTalk application name.</param>
        /// <param name="data">JSON string representing the SqlAgentJobsSettings configuration.</param>
        /// <returns>An ApiCollection indicating success or failure.</returns>
        public ApiCollection SaveSqlAgentJobs(string resourceName, string categoryName, string applicationName, string data)
        {
            var collection = new Collection() { Items = new List<Item>() };
            var status = new ExecutedActionMessage() { StatusOk = true };

            try
            {
                // Unlike SaveThresholds, empty data gets its own message before any parsing,
                // separate from the JSON-null case.
                if (!string.IsNullOrEmpty(data))
                {
                    var sqlAgentJobs = JsonConvert.DeserializeObject<Gallerel.MonitoringAgent.BizTalk.Models.Settings.SqlAgentJobsSettings>(data);

                    if (sqlAgentJobs != null) // Save the result
                    {
                        var settings = ReadFromSettingsFileJson<Gallerel.MonitoringAgent.BizTalk.Models.SettingsModel>();

                        // A settings file without this section gets the defaults first, so the two
                        // assignments below never write into a null object.
                        if (settings.HealthCheckConfiguration.SqlAgentJobs == null)
                        {
                            settings.HealthCheckConfiguration.SqlAgentJobs = HealthCheckConfiguration.DefaultSettingsSqlAgentJobs;
                        }

                        settings.HealthCheckConfiguration.SqlAgentJobs.Enabled = sqlAgentJobs.Enabled;
                        // The override list is replaced, not merged. A null list becomes empty,
                        // and entries whose Filter is null, empty or whitespace are dropped.
                        // Example: filters "Backup", "" and "  " leave one override, "Backup".
                        settings.HealthCheckConfiguration.SqlAgentJobs.Overrides = (sqlAgentJobs.Overrides ?? new List<SqlAgentJobOverride>())
                            .Where(o => !string.IsNullOrWhiteSpace(o.Filter))
                            .ToList();

                        // The save happens only after both fields are set, so an exception above
                        // leaves the settings file untouched.
                        SaveSettingsAndClearCache(settings);

                        return Response_Ok(collection);
                    }
                    else
                    {
                        // Reached when data was non-empty but deserialised to null, such as the
                        // JSON literal null.
                        string errorMessage = $"There is a problem parsing data: '{data}' for Resource: '{resourceName}'";

                        base.LogError(errorMessage, null);

                        status.Message = errorMessage;
                        status.StatusOk = false;
                    }
                }
                else
                {
                    string errorMessage = $"No data was supplied for Resource: '{resourceName}'";

                    base.LogError(errorMessage, null);

                    status.Message = errorMessage;
                    status.StatusOk = false;
                }
            }
            catch (Exception exception)
            {
                status.Message = LogFailure($"There is a problem to Save the SQL Agent Jobs settings for Resource '{resourceName}'", exception);
                status.StatusOk = false;

                return Response_InternalServerError("500", "Exception", status.Message, null);
            }

            // Both non-exception failure branches end here with the message they set.
            return Response_InternalServerError("500", "Failed to save", status.Message, null);
        }

        /// <summary>
        /// Saves the tracking settings.
        /// </summary>
        /// <param name="resourceName">The name of the resource to save tracking settings for.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="applicationName">The BizTalk application name.</param>
        /// <param name="userIdentity">Username of the caller (if supplied by Webserver).</param>
        /// <param name="data">Tracking data encoded as JSON.</param>
        /// <returns>An ApiCollection indicating success or failure.</returns>
        public ApiCollection SaveTracking(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            // The three names are passed by ref so StandardUrlEncoded can replace them before any
            // catalog lookup or audit uses them.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection() { Items = new List<Item>() };

            // The message is preset to success and never changed on the non-exception path, so it
            // is returned even when no port or orchestration matched.
            var status = new ExecutedActionMessage() { StatusOk = true, Message = $"Tracking settings saved successfully" };

            // The payload supplies the tracking choices and, for receive locations, the name of
            // the owning port.
            var t = JsonConvert.DeserializeObject<Gallerel.MonitoringAgent.BizTalk.Models.Tracking>(data);

            try
            {
                // Holds the new tracking setting as text for the audit entry; it stays null when
                // nothing was changed, and that suppresses the audit.
                string _trackingType = null;

                var btsCatalog = new BtsCatalogExplorer
                {
                    ConnectionString = this._settings.ConnectionString
                };

                // The explorer is disposed at the end of the using block whether or not a case
                // ran, so every exit from the switch releases the catalog.
                using (var catalog = btsCatalog)
                {
                    // Category names are matched exactly; any other category falls through without
                    // changing anything and leaves _trackingType null.
                    switch (categoryName)
                    {
                        case "Send Port":

                            // Send ports are looked up directly by resourceName within the named
                            // application; a missing port leaves the catalog unsaved.
                            var sendPort = catalog.Applications[applicationName].SendPorts[resourceName];

                            if (sendPort == null) break;

                            // IsSend is set on the payload before it is handed to
                            // PortHelper.GetTrackingTypes, so the helper sees a send-side request;
                            // the receive branch leaves IsSend as it came from the JSON.
                            t.IsSend = true;

                            // Tracking is assigned to the port and immediately read back as text,
                            // so the audit records the value the port now holds.
                            sendPort.Tracking = Helpers.PortHelper.GetTrackingTypes(t);
                            _trackingType = $"{sendPort.Tracking}";

                            Helpers.CatalogExtensions.SaveChangesOrDiscard(catalog);
                            break;

                        case "Receive Location":

                            // Tracking for a receive location is applied to its receive port,
                            // which is found by t.PortName from the payload rather than by
                            // resourceName.
                            var _receivePort = catalog.Applications[applicationName].ReceivePorts[t.PortName];

                            if (_receivePort == null) break;

                            _receivePort.Tracking = Helpers.PortHelper.GetTrackingTypes(t);
                            _trackingType = $"{_receivePort.Tracking}";

                            Helpers.CatalogExtensions.SaveChangesOrDiscard(catalog);
                            break;

                        case "Orchestration":

                            // Orchestrations are resolved through the source manager rather than
                            // the application's collection, and a null result skips both the
                            // change and the save.
                            var orchestration = _sourceManager.GetBtsOrchestrationFromResource(catalog, resourceName, applicationName);

                            if (orchestration != null)
                            {
                                // Orchestrations use their own conversion,
                                // GetOrchestrationTrackingTypes, because in ExplorerOM their
                                // Tracking property takes orchestration tracking types rather than
                                // port tracking types.
                                orchestration.Tracking = Helpers.PortHelper.GetOrchestrationTrackingTypes(t);
                                _trackingType = $"{orchestration.Tracking}";
                                Helpers.CatalogExtensions.SaveChangesOrDiscard(catalog);
                            }
                            break;
                    }
                }

                // The audit entry is written only after the catalog is closed, only when a
                // tracking value was set and only when auditing is enabled.
                if (!string.IsNullOrWhiteSpace(_trackingType))
                {
                    if (this._settings.AuditIsEnabled)
                    {
                        this._sourceManager.Connector.Audit(resourceName, categoryName, applicationName, $"Tracking: {_trackingType}", userIdentity);
                    }
                }

                // The source cache is cleared after every call that does not throw, including
                // calls that matched nothing.
                InvalidateSourceCache();
            }
            catch (Exception exception)
            {
                status.Message = LogFailure($"Action failed for resource '{resourceName}'", exception);
                status.StatusOk = false;

                return Response_InternalServerError("500", "Exception", status.Message, null);
            }

            // On success the response carries the status as its only item, together with the
            // Tracking templates.
            collection.Items.Add(new Item()
            {
                Data = status
            });

            collection.Template = GetTemplates(new List<string> { "_CommonScripts", "Tracking" });

            return Response_Ok(collection);
        }

        /// <summary>
        /// Saves the description for a specified resource within a BizTalk application.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="applicationName">The name of the BizTalk application.</param>
        /// <param name="userIdentity">Username of the caller (if supplied by Webserver).</param>
        /// <param name="data">The data containing the description to be saved.</param>
        /// <returns>An ApiCollection indicating success or failure.</returns>
        public ApiCollection SaveDescription(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection() { Items = new List<Item>() };

            var status = new ExecutedActionMessage() { StatusOk = true };

            // The same Tracking model is reused here; the description helpers read only its
            // Description, RouteFailedMessage and PortName fields.
            var t = JsonConvert.DeserializeObject<Gallerel.MonitoringAgent.BizTalk.Models.Tracking>(data);

            try
            {
                var btsCatalog = new BtsCatalogExplorer
                {
                    ConnectionString = this._settings.ConnectionString
                };

                using (var catalog = btsCatalog)
                {
                    // The helper applies and saves the change and reports whether a description
                    // changed. UpdateDescriptionStatus then turns that flag into the message and
                    // the audit entry, and both run while the catalog is still open.
                    var changedDescription = ProcessDescriptionChange(categoryName, resourceName, applicationName, userIdentity, t, catalog);

                    UpdateDescriptionStatus(status, changedDescription, resourceName, categoryName, applicationName, userIdentity);
                }

                // The cache is cleared even when nothing was changed.
                InvalidateSourceCache();
            }
            catch (Exception exception)
            {
                status.Message = LogFailure($"Action failed for resource '{resourceName}'", exception);
                status.StatusOk = false;

                return Response_InternalServerError("500", "Exception", status.Message, null);
            }

            // Unlike SaveTracking, this response has no templates attached.
            collection.Items.Add(new Item()
            {
                Data = status
            });

            return Response_Ok(collection);
        }

        /// <summary>
        /// Dispatches on the exact category name; an unknown category returns false, which
        /// UpdateDescriptionStatus reports as no changes. Only the send port and receive location
        /// helpers receive userIdentity, because they also audit route-failed changes themselves.
        /// </summary>
        private bool ProcessDescriptionChange(
    string categoryName,
    string resourceName,
    string applicationName,
    string userIdentity,
    Gallerel.MonitoringAgent.BizTalk.Models.Tracking t,
    BtsCatalogExplorer catalog)
        {
            switch (categoryName)
            {
                case "Send Port":
                    return SaveSendPortDescription(resourceName, applicationName, userIdentity, t, catalog);

                case "Receive Location":
                    return SaveReceiveLocationDescription(resourceName, applicationName, userIdentity, t, catalog);

                case "Orchestration":
                    return SaveOrchestrationDescription(resourceName, applicationName, t, catalog);

                case "Send Port Group":
                    return SaveSendPortGroupDescription(resourceName, applicationName, t, catalog);

                case "Application":
                    return SaveApplicationDescription(applicationName, t, catalog);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Applies both RouteFailedMessage and Description from the payload to the send port and
        /// saves once if either differed. The return value reflects only the description, so a
        /// change to failed-message routing alone is saved and audited here but reported by the
        /// caller as no changes.
        /// </summary>
        private bool SaveSendPortDescription(
            string resourceName,
            string applicationName,
            string userIdentity,
            Gallerel.MonitoringAgent.BizTalk.Models.Tracking t,
            BtsCatalogExplorer catalog)
        {
            var port = catalog.Applications[applicationName].SendPorts[resourceName];

            if (port == null) return false;

            bool routeFailedChanged = false;
            bool descriptionChanged = false;

            // Failed-message routing is audited as soon as it differs, before the save below runs.
            if (port.RouteFailedMessage != t.RouteFailedMessage)
            {
                port.RouteFailedMessage = t.RouteFailedMessage;
                routeFailedChanged = true;

                // Audit Enable/Disable failed message routing
                if (this._settings.AuditIsEnabled)
                {
                    this._sourceManager.Connector.Audit(resourceName, "Send Port", applicationName, $"Enable failed message routing: {t.RouteFailedMessage}", userIdentity);
                }
            }

            if (port != null && port.Description != t.Description)
            {
                port.Description = t.Description;
                descriptionChanged = true;
            }

            // One save covers both changes; Refresh then reloads the catalog so later reads on the
            // same explorer see the saved state.
            if (routeFailedChanged || descriptionChanged)
            {
                Helpers.CatalogExtensions.SaveChangesOrDiscard(catalog);
                catalog.Refresh();
            }

            return descriptionChanged;
        }

        /// <summary>
        /// Follows the same pattern as the send port helper, but the port is the receive port named
        /// by t.PortName, and the description is set on its receive location named resourceName.
        /// </summary>
        private bool SaveReceiveLocationDescription(
            string resourceName,
            string applicationName,
            string userIdentity,
            Gallerel.MonitoringAgent.BizTalk.Models.Tracking t,
            BtsCatalogExplorer catalog)
        {
            var port = catalog.Applications[applicationName].ReceivePorts[t.PortName];

            if (port == null) return false;

            bool routeFailedChanged = false;
            bool descriptionChanged = false;

            if (port.RouteFailedMessage != t.RouteFailedMessage)
            {
                port.RouteFailedMessage = t.RouteFailedMessage;
                routeFailedChanged = true;

                // Audit Enable/Disable failed message routing
                if (this._settings.AuditIsEnabled)
                {
                    // Audited under the receive port's name with the category "Receive Port", not
                    // the category the caller passed.
                    this._sourceManager.Connector.Audit(port.Name, "Receive Port", applicationName, $"Enable failed message routing: {t.RouteFailedMessage}", userIdentity);
                }
            }

            // Stops at the first location named resourceName whose description differs. A matching
            // name with an identical description is skipped, so the loop runs on and leaves
            // descriptionChanged false.
            foreach (Microsoft.BizTalk.ExplorerOM.ReceiveLocation recLoc in port.ReceiveLocations)
            {
                if (recLoc.Name == resourceName && recLoc.Description != t.Description)
                {
                    recLoc.Description = t.Description;
                    descriptionChanged = true;

                    // Audit Change Description
                    if (this._settings.AuditIsEnabled)
                    {
                        // Together with the entry written by UpdateDescriptionStatus, a changed
                        // location description produces two audit entries: this one under the
                        // receive port and one under the receive location.
                        this._sourceManager.Connector.Audit(port.Name, "Receive Port", applicationName, "Changed description for Receive Location: " + recLoc.Name, userIdentity);
                    }

                    break; // break the loop as we found the receive location
                }
            }

            // As in the send port helper, one save and refresh cover both kinds of change.
            if (routeFailedChanged || descriptionChanged)
            {
                Helpers.CatalogExtensions.SaveChangesOrDiscard(catalog);
                catalog.Refresh();
            }

            return descriptionChanged;
        }

        /// <summary>
        /// Saves immediately when the description differs; unlike the port helpers it does not call
        /// Refresh and writes no audit entry itself.
        /// </summary>
        private bool SaveOrchestrationDescription(
            string resourceName,
            string applicationName,
            Gallerel.MonitoringAgent.BizTalk.Models.Tracking t,
            BtsCatalogExplorer catalog)
        {
            var orchestration = _sourceManager.GetBtsOrchestrationFromResource(catalog, resourceName, applicationName);

            if (orchestration != null && orchestration.Description != t.Description)
            {
                orchestration.Description = t.Description;
                Helpers.CatalogExtensions.SaveChangesOrDiscard(catalog);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Static because it uses only the catalog; a missing group or an identical description
        /// returns false without saving.
        /// </summary>
        private static bool SaveSendPortGroupDescription(
            string resourceName,
            string applicationName,
            Gallerel.MonitoringAgent.BizTalk.Models.Tracking t,
            BtsCatalogExplorer catalog)
        {
            var sendPortGroup = catalog.Applications[applicationName].SendPortGroups[resourceName];

            if (sendPortGroup != null && sendPortGroup.Description != t.Description)
            {
                sendPortGroup.Description = t.Description;
                Helpers.CatalogExtensions.SaveChangesOrDiscard(catalog);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up the application itself by applicationName, so resourceName plays no part for
        /// this category.
        /// </summary>
        private static bool SaveApplicationDescription(
            string applicationName,
            Gallerel.MonitoringAgent.BizTalk.Models.Tracking t,
            BtsCatalogExplorer catalog)
        {
            var applicationObj = catalog.Applications[applicationName];

            if (applicationObj != null && applicationObj.Description != t.Description)
            {
                applicationObj.Description = t.Description;
                Helpers.CatalogExtensions.SaveChangesOrDiscard(catalog);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the user-facing message from the change flag and writes the single description
        /// audit entry for every category. StatusOk is always true when called from
        /// SaveDescription, so the flag alone decides the branch.
        /// </summary>
        private void UpdateDescriptionStatus(
            ExecutedActionMessage status,
            bool changedDescription,
            string resourceName,
            string categoryName,
            string applicationName,
            string userIdentity)
        {
            if (changedDescription && status.StatusOk)
            {
                status.Message = $"Description was successfully saved";

                if (this._settings.AuditIsEnabled)
                {
                    this._sourceManager.Connector.Audit(
                        resourceName,
                        categoryName,
                        applicationName,
                        "Changed description",
                        userIdentity);
                }
            }
            else
            {
                // Also used when the category is unknown or the target object was not found,
                // because all of those cases return false.
                status.Message = "No changes were made to the current configuration.";
            }
        }

        /// <summary>
        /// Saves the suspended instances for a suspended instances resource.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="applicationName">The name of the BizTalk application.</param>
        /// <param name="data">The data containing the suspended instances to be saved.</param>
        /// <returns>An ApiCollection indicating success or failure.</returns>
        public ApiCollection SaveSuspendedInstances(string resourceName, string categoryName, string applicationName, string data)
        {
            // The names are passed by ref for the same reason as in SaveTracking, before they are
            // used to key the settings.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var collection = new Collection() { Items = new List<Item>() };

            var status = new ExecutedActionMessage() { StatusOk = true };

            try
            {
                // The request body is read twice, as a typed count-and-time threshold and as a raw
                // JObject, and both forms are passed to UpdateSuspendedInstanceThresholds
                // together.
                var settings = JsonConvert.DeserializeObject<Models.Settings.Base.CountAndTimeSpanThreshold>(data);
                // JObject.Parse throws on malformed JSON or on JSON that is not an object, and the
                // catch turns that into a 500 before anything is saved.
                var jsonSettings = Newtonsoft.Json.Linq.JObject.Parse(data);
                var configurationSettings = ReadFromSettingsFileJson<Gallerel.MonitoringAgent.BizTalk.Models.SettingsModel>();

                // The order matters: the category decides the port info, the application entry is
                // then fetched or created in the loaded settings, and that entry is searched for a
                // resource-specific threshold before the update.
                var portInfo = ParseCategoryAndExtractPortInfo(categoryName, resourceName);
                
                var thresholdForCurrentApplication = GetOrCreateApplicationThreshold(configurationSettings, applicationName);
                
                var existingConfigForRequestedResource = FindSpecificServiceThreshold(thresholdForCurrentApplication, portInfo);

                UpdateSuspendedInstanceThresholds(
                    configurationSettings,
                    jsonSettings,
                    settings,
                    thresholdForCurrentApplication,
                    existingConfigForRequestedResource,
                    portInfo);

                // Writing happens last, so an invalid category or a parse error leaves the
                // settings file untouched.
                SaveSettingsAndClearCache(configurationSettings);
            }
            catch (Exception exception)
            {
                status.Message = LogFailure($"Action failed for resource '{resourceName}'", exception);
                status.StatusOk = false;

                return Response_InternalServerError("500", "Exception", status.Message, null);
            }

            // The success message is set only after the save returns, and the Tracking templates
            // are reused for this response.
            status.Message = $"Settings successfully saved";

            collection.Items.Add(new Item()
            {
                Data = status
            });

            collection.Template = GetTemplates(new List<string> { "_CommonScripts", "Tracking" });

            return Response_Ok(collection);
        }

        /// <summary>
        /// Maps the category text to the port info that keys suspended-instance thresholds.
        /// string.Equals makes the match exact and case-sensitive. Any unlisted text, including a
        /// not-resumable orchestration category, throws ArgumentException, which
        /// SaveSuspendedInstances turns into a 500.
        /// </summary>
        private SuspendedInstancePortInfo ParseCategoryAndExtractPortInfo(string categoryName, string resourceName)
        {
            // The two plain categories are application-wide: the port name is empty,
            // IsApplicationLevel is true and the port type is set to Receive.
            if (categoryName.Equals("Suspended instance(s) (not resumable)") || 
                categoryName.Equals("Suspended instance(s) (resumable)"))
            {
                return new SuspendedInstancePortInfo
                {
                    PortName = string.Empty,
                    PortType = Gallerel.MonitoringAgent.BizTalk.Models.Settings.SuspendedInstansesPortType.Receive,
                    IsApplicationLevel = true
                };
            }
            else if (categoryName.Equals("Suspended instance(s) (resumable) - Send Port"))
            {
                // Per-port categories pass resourceName as the port name, together with the base
                // category text without its port suffix. Example: "Suspended instance(s)
                // (resumable) - Send Port" gives the base "Suspended instance(s) (resumable)" and
                // the type Send.
                return CreatePortInfo(resourceName, "Suspended instance(s) (resumable)", 
                    Gallerel.MonitoringAgent.BizTalk.Models.Settings.SuspendedInstansesPortType.Send);
            }
            else if (categoryName.Equals("Suspended instance(s) (not resumable) - Send Port"))
            {
                return CreatePortInfo(resourceName, "Suspended instance(s) (not resumable)", 
                    Gallerel.MonitoringAgent.BizTalk.Models.Settings.SuspendedInstansesPortType.Send);
            }
            else if (categoryName.Equals("Suspended instance(s) (resumable) - Receive Port"))
            {
                return CreatePortInfo(resourceName, "Suspended instance(s) (resumable)", 
                    Gallerel.MonitoringAgent.BizTalk.Models.Settings.SuspendedInstansesPortType.Receive);
            }
            else if (categoryName.Equals("Suspended instance(s) (not resumable) - Receive Port"))
            {
                return CreatePortInfo(resourceName, "Suspended instance(s) (not resumable)", 
                    Gallerel.MonitoringAgent.BizTalk.Models.Settings.SuspendedInstansesPortType.Receive);
            }
            else if (categoryName.Equals("Suspended instance(s) (resumable) - Orchestration"))
            {
                return CreatePortInfo(resourceName, "Suspended instance(s) (resumable)", 
                    Gallerel.MonitoringAgent.BizTalk.Models.Settings.SuspendedInstansesPortType.Orchestration);
            }
            else
            {
                throw new ArgumentException($"Invalid category '{categoryName}' for suspended instances", nameof(categoryName));
            }
        }
    }
}
