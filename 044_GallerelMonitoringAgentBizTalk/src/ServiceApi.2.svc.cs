/*
 * Stores per-application alert thresholds in a JSON settings model and changes message tracking on
 * send ports, receive ports, orchestrations and pipelines, for the service's endpoints. The
 * threshold endpoints read the whole settings model, find or append the entry for the application,
 * copy counts and time spans from the typed JSON and Description from the raw JSON, then save and
 * clear the settings cache. The tracking endpoint deserializes the requested changes and loads the
 * live artifacts for the resource. It rejects the request if any live value differs from what the
 * client last saw, writes the rest through one BtsCatalogExplorer, audits each change and
 * invalidates the source cache. The suspended-instance helpers build port info, find or create
 * application and service entries, and write at application or service level depending on
 * SuspendedInstancesByService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceModel.Web;

using Dapper;

using log4net;

using Microsoft.BizTalk.ExplorerOM;
using Microsoft.BizTalk.Operations;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Agents.Helpers;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Actions;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;


namespace Gallerel.MonitoringAgent.BizTalk
{
    /// <summary>
    /// https://stackoverflow.com/questions/23506506/how-do-i-get-the-query-metadata-for-the-message-received-by-a-wcf-request-handle
    /// https://stackoverflow.com/questions/24309420/use-datacontractjsonserializer-to-deserialize-into-c-sharp-dynamic-object
    /// 
    /// 1. You can not use async + await in a SelfHosted Windows Service WCF 4.x. Even if IIS/ASP.NET 5 (vNext) is cool.
    /// 2. BizTalk 2010, 2013, 2013 R2 and 2016 (2016 only in v 5.12) all work on .NET 4.0 and NOT .NET 4.5. 
    /// 3. Time span format for Hours:Minutes, remember to account for more than 24 hours time spans. https://msdn.microsoft.com/en-us/library/ee372286(v=vs.110).aspx.
    /// </summary>
    public partial class ServiceApi : ServiceApiBase, IBizTalkContract
    {
        #region "Helpers"

        // Helper class to store extracted port information
        private class SuspendedInstancePortInfo
        {
            /// <summary>
            /// Port name after the resource suffix has been cut off by CreatePortInfo.
            /// </summary>
            public string PortName { get; set; }
            /// <summary>
            /// Together with PortName, this is the key for a service entry in
            /// FindSpecificServiceThreshold.
            /// </summary>
            public SuspendedInstansesPortType PortType { get; set; }
            /// <summary>
            /// When true, FindSpecificServiceThreshold returns null without searching, so no
            /// service-level entry is used.
            /// </summary>
            public bool IsApplicationLevel { get; set; }
        }

        /// <summary>
        /// Builds port info for a service-level entry; IsApplicationLevel is always false here.
        /// </summary>
        private SuspendedInstancePortInfo CreatePortInfo(string resourceName, string suffixToRemove, SuspendedInstansesPortType portType)
        {
            // Drops the suffix plus three more characters, e.g. "Orders - Send" (13 chars) with
            // suffix "Send" (4) gives Substring(0, 13 - 4 - 3 = 6) = "Orders". A resourceName
            // shorter than suffix length plus 3 gives a negative length and Substring throws
            // ArgumentOutOfRangeException.
            string portName = resourceName.Substring(0, resourceName.Length - suffixToRemove.Length - 3);
            return new SuspendedInstancePortInfo
            {
                PortName = portName,
                PortType = portType,
                IsApplicationLevel = false
            };
        }

        /// <summary>
        /// Returns the application's suspended-instance entry from the settings model, appending a
        /// new one when none exists, so callers can always write to the result.
        /// </summary>
        private SpecificSuspendedInstancesThreshold GetOrCreateApplicationThreshold(SettingsModel settingsModel, string applicationName)
        {
            // Takes the first entry whose name matches by Strings.Compare with its third argument
            // true; later entries with a matching name are never touched.
            var applicationThreshold = settingsModel.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold
                .FirstOrDefault(s => Strings.Compare(s.ApplicationName, applicationName, true));

            // A new entry gets an empty service list so UpdateServiceLevelThresholds can Add to it
            // without a null check. It also takes UseGlobalThresholds from the model's current
            // SuspendedInstancesByService flag.
            if (applicationThreshold == null)
            {
                // Create new application threshold
                applicationThreshold = new SpecificSuspendedInstancesThreshold
                {
                    ApplicationName = applicationName,
                    SpecificServicesThreshold = new List<SpecificSuspendedInstancesByServiceThreshold>(),
                    UseGlobalThresholds = settingsModel.SuspendedInstancesByService
                };

                // The entry is added to the live model list, so it is only persisted if the caller
                // later saves this same settingsModel.
                settingsModel.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold.Add(applicationThreshold);
            }

            return applicationThreshold;
        }

        /// <summary>
        /// Finds the service-level entry for a port, or null when the port info is application
        /// level, the application entry is null, or it has no service list.
        /// </summary>
        static private SpecificSuspendedInstancesByServiceThreshold FindSpecificServiceThreshold(
            SpecificSuspendedInstancesThreshold applicationThreshold,
            SuspendedInstancePortInfo portInfo)
        {
            // Service-level thresholds
            if (portInfo.IsApplicationLevel || applicationThreshold?.SpecificServicesThreshold == null)
                return null;

            // SingleOrDefault throws InvalidOperationException if two entries share the same
            // PortType and PortName, so the list must keep that pair unique.
            return applicationThreshold.SpecificServicesThreshold.SingleOrDefault(s =>
                s.PortType == portInfo.PortType && s.PortName == portInfo.PortName);
        }

        /// <summary>
        /// Chooses where the thresholds go from the model-wide SuspendedInstancesByService flag,
        /// not from portInfo.IsApplicationLevel.
        /// </summary>
        private void UpdateSuspendedInstanceThresholds(
            SettingsModel settingsModel,
            JObject jObj,
            CountAndTimeSpanThreshold t,
            SpecificSuspendedInstancesThreshold applicationThreshold,
            SpecificSuspendedInstancesByServiceThreshold serviceThreshold,
            SuspendedInstancePortInfo portInfo)
        {
            // With the flag off, the values land on the application entry and serviceThreshold and
            // portInfo are ignored.
            if (!settingsModel.SuspendedInstancesByService)
            {
                // Handle message level thresholds
                UpdateApplicationLevelThresholds(jObj, t, applicationThreshold);
            }
            else
            {
                // Handle service level thresholds
                UpdateServiceLevelThresholds(jObj, t, applicationThreshold, serviceThreshold, portInfo);
            }
        }

        /// <summary>
        /// Copies the four threshold values onto the application entry; the caller must pass a
        /// non-null entry, otherwise the first assignment throws NullReferenceException.
        /// </summary>
        private static void UpdateApplicationLevelThresholds(
            JObject jObj,
            CountAndTimeSpanThreshold t,
            SpecificSuspendedInstancesThreshold applicationThreshold)
        {
            // A missing "Description" key gives a null token, and the string cast turns it into
            // null, so an absent description clears the stored one.
            applicationThreshold.Description = (string)jObj["Description"];
            applicationThreshold.ErrorThreshold = t.ErrorThreshold;
            applicationThreshold.WarningThreshold = t.WarningThreshold;
            applicationThreshold.ErrorTimeSpan = t.ErrorTimeSpan;
            applicationThreshold.WarningTimeSpan = t.WarningTimeSpan;
        }

        /// <summary>
        /// Writes the values to the service entry, creating it from portInfo when serviceThreshold
        /// is null. The description still goes on the application entry, because service entries
        /// carry only the numbers.
        /// </summary>
        private void UpdateServiceLevelThresholds(
            JObject jObj,
            CountAndTimeSpanThreshold t,
            SpecificSuspendedInstancesThreshold applicationThreshold,
            SpecificSuspendedInstancesByServiceThreshold serviceThreshold,
            SuspendedInstancePortInfo portInfo)
        {
            // When creating, applicationThreshold.SpecificServicesThreshold must not be null.
            // GetOrCreateApplicationThreshold guarantees this only for entries it creates itself.
            if (serviceThreshold == null)
            {
                // Create a new service threshold if it doesn't exist
                serviceThreshold = new SpecificSuspendedInstancesByServiceThreshold
                {
                    PortName = portInfo.PortName,
                    PortType = portInfo.PortType,
                };

                // Appending here makes the new entry visible to later FindSpecificServiceThreshold
                // calls on the same model.
                applicationThreshold.SpecificServicesThreshold.Add(serviceThreshold);
            }

            // Shared by all services of the application, so saving one service also overwrites the
            // application's description.
            applicationThreshold.Description = (string)jObj["Description"];
            // Update the service threshold values
            serviceThreshold.ErrorThreshold = t.ErrorThreshold;
            serviceThreshold.WarningThreshold = t.WarningThreshold;
            serviceThreshold.ErrorTimeSpan = t.ErrorTimeSpan;
            serviceThreshold.WarningTimeSpan = t.WarningTimeSpan;
        }

        /// <summary>
        /// Validates tracking changes.
        /// </summary>
        /// <param name="newTrackingSettings">The new tracking settings.</param>
        /// <param name="bizTalkArtifacts">The biz talk artifacts.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns></returns>
        private TrackingValidationResult ValidateTrackingChanges(
    List<TrackingSettings> newTrackingSettings,
    List<BizTalkArtifact> bizTalkArtifacts,
    string resourceName)
        {
            // Snapshot of live tracking for just the artifacts named in the request, with
            // CurrentTracking and NewTracking both set to the live value. The query is deferred,
            // so it is re-run every time it is enumerated, here and again by the Except calls.
            var trackingBeforeSave = bizTalkArtifacts
                .Select(b => new TrackingSettings { Id = b.Id, CurrentTracking = b.TrackingValue, NewTracking = b.TrackingValue })
                .Where(t => newTrackingSettings.Any(nt => nt.Id == t.Id));

            // Any snapshot entry that TrackingSettingsCurrentComparer does not match to a request
            // entry means the live value no longer agrees with what the client sent, so nothing is
            // saved.
            if (trackingBeforeSave.Except(newTrackingSettings, new TrackingSettingsCurrentComparer()).Any())
            {
                return new TrackingValidationResult
                {
                    IsValid = false,
                    ErrorMessage = $"No tracking settings were saved for resource '{resourceName}', since the changes have already been made in BizTalk"
                };
            }

            // Keeps the request entries that TrackingSettingsNewComparer does not match to the
            // snapshot. This is also deferred and is evaluated again by each Any and foreach in
            // ApplyTrackingChanges. Request Ids with no live artifact are not in the snapshot, so
            // they pass through here and are dropped later when the artifact lookup returns null.
            var trackingsToModify = newTrackingSettings.Except(trackingBeforeSave, new TrackingSettingsNewComparer());

            return new TrackingValidationResult
            {
                IsValid = true,
                TrackingsToModify = trackingsToModify
            };
        }

        /// <summary>
        /// Applies the tracking changes.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="userIdentity">The user identity.</param>
        /// <param name="trackingsToModify">The trackings to modify.</param>
        /// <param name="bizTalkArtifacts">The biz talk artifacts.</param>
        /// <param name="status">The status.</param>
        /// <returns></returns>
        private int ApplyTrackingChanges(
            string resourceName,
            string userIdentity,
            IEnumerable<TrackingSettings> trackingsToModify,
            List<BizTalkArtifact> bizTalkArtifacts,
            ExecutedActionMessage status)
        {
            // Counts the artifacts handed to ApplySingleTrackingChange; SaveBizTalkTracking uses
            // this count as the number of changed items.
            int numberOfSkippedItems = 0;

            // Returns before a catalog connection is opened when there is nothing to change.
            if (!trackingsToModify.Any()) return numberOfSkippedItems;

            try
            {
                // One catalog instance holds every edit of this call, and the using block disposes
                // it even when an exception is thrown.
                using (BtsCatalogExplorer catalog = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString })
                {
                    foreach (var trackingSetting in trackingsToModify)
                    {
                        // SingleOrDefault throws if two live artifacts share an Id. That lands in
                        // the catch below, sets the failure status and rethrows.
                        var bizTalkArtifact = bizTalkArtifacts.SingleOrDefault(s => s.Id == trackingSetting.Id);

                        // Skips artifacts whose ApplicationId is not in the source manager's
                        // application map, because ApplySingleTrackingChange indexes that map
                        // directly and would throw KeyNotFoundException.
                        if (bizTalkArtifact != null && _sourceManager._applications.ContainsKey(bizTalkArtifact.ApplicationId))
                        {
                            // Incremented before the apply call, so an artifact counts even when
                            // its resource name matches no case or the catalog lookup finds
                            // nothing.
                            numberOfSkippedItems++;
                            ApplySingleTrackingChange(catalog, resourceName, userIdentity, trackingSetting, bizTalkArtifact);
                        }
                    }

                    // Called once after the loop, so every edit made on this catalog goes through
                    // this single save call.
                    catalog.SaveChangesOrDiscard();
                }
            }
            catch (Exception e)
            {
                // The status object belongs to the caller; it is marked failed before the
                // exception is rethrown.
                status.Message = LogFailure($"Failed to save tracking settings for resource '{resourceName}'", e);
                status.StatusOk = false;
                // Rethrowing leaves the response to the caller. SaveBizTalkTracking catches it and
                // returns its own generic failure message.
                throw;
            }

            return numberOfSkippedItems;
        }

        /// <summary>
        /// Applies a single tracking change to a BizTalk artifact.
        /// </summary>
        /// <param name="catalog">The BizTalk catalog.</param>
        /// <param name="resourceName">Name of the resource type.</param>
        /// <param name="userIdentity">The user identity making the change.</param>
        /// <param name="trackingSetting">The tracking settings to apply.</param>
        /// <param name="bizTalkArtifact">The BizTalk artifact.</param>
        private void ApplySingleTrackingChange(
            BtsCatalogExplorer catalog,
            string resourceName,
            string userIdentity,
            TrackingSettings trackingSetting,
            BizTalkArtifact bizTalkArtifact)
        {
            // Safe to index directly only because ApplyTrackingChanges already checked ContainsKey
            // for this ApplicationId.
            var application = _sourceManager._applications[bizTalkArtifact.ApplicationId];

            // Dispatches on the exact, case-sensitive resource name; any other name falls through
            // and changes nothing.
            switch (resourceName)
            {
                case "Send Ports":
                case "Send ports Solicit/Response":
                    ApplySendPortTracking(catalog, application.Name, bizTalkArtifact.Name, trackingSetting, userIdentity);
                    break;

                case "Receive ports":
                case "Receive ports Request/Response":
                    ApplyReceivePortTracking(catalog, application.Name, bizTalkArtifact.Name, trackingSetting, userIdentity);
                    break;

                case "Orchestrations":
                    ApplyOrchestrationTracking(catalog, application.Name, bizTalkArtifact.Name, trackingSetting, userIdentity);
                    break;

                // Pipelines are looked up in the catalog-wide collection by name alone, so the
                // application name is not passed.
                case "Pipelines":
                    ApplyPipelineTracking(catalog, bizTalkArtifact.Name, trackingSetting, userIdentity);
                    break;
            }
        }

        /// <summary>
        /// Applies tracking settings to a send port.
        /// </summary>
        /// <param name="catalog">The BizTalk catalog.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="artifactName">Name of the artifact.</param>
        /// <param name="trackingSetting">The tracking settings.</param>
        /// <param name="userIdentity">The user identity.</param>
        private void ApplySendPortTracking(
            BtsCatalogExplorer catalog,
            string applicationName,
            string artifactName,
            TrackingSettings trackingSetting,
            string userIdentity)
        {
            // Looked up by application name and then port name; the null check below skips a port
            // the collection does not return.
            var sp = catalog.Applications[applicationName].SendPorts[artifactName];
            if (sp is not null)
            {
                // The integer from the request is cast straight to the flags enum, so any int
                // value is accepted here without a range check.
                sp.Tracking = (TrackingTypes)trackingSetting.NewTracking;

                // Reads back the value now set on the port and formats it with the enum's
                // ToString, for the audit text.
                string tracking = $"{sp.Tracking}";
                // An audit entry is written only when auditing is enabled in settings; the
                // property change itself is made either way.
                if (!string.IsNullOrWhiteSpace(tracking) && _settings.AuditIsEnabled)
                {
                    _sourceManager.Connector.Audit(sp.Name, "Send Port", sp.Application.Name,
                        $"Tracking: {tracking}", userIdentity);
                }
            }
        }

        /// <summary>
        /// Applies tracking settings to a receive port.
        /// </summary>
        /// <param name="catalog">The BizTalk catalog.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="artifactName">Name of the artifact.</param>
        /// <param name="trackingSetting">The tracking settings.</param>
        /// <param name="userIdentity">The user identity.</param>
        private void ApplyReceivePortTracking(
            BtsCatalogExplorer catalog,
            string applicationName,
            string artifactName,
            TrackingSettings trackingSetting,
            string userIdentity)
        {
            // Same steps as the send-port case, using the application's receive-port collection.
            var rp = catalog.Applications[applicationName].ReceivePorts[artifactName];
            if (rp is not null)
            {
                // Uses the same TrackingTypes enum as send ports, so the same integer means the
                // same flags on both kinds of port.
                rp.Tracking = (TrackingTypes)trackingSetting.NewTracking;

                string tracking = $"{rp.Tracking}";
                if (!string.IsNullOrWhiteSpace(tracking) && _settings.AuditIsEnabled)
                {
                    _sourceManager.Connector.Audit(rp.Name, "Receive Port", rp.Application.Name,
                        $"Tracking: {tracking}", userIdentity);
                }
            }
        }

        /// <summary>
        /// Applies tracking settings to an orchestration.
        /// </summary>
        /// <param name="catalog">The BizTalk catalog.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="artifactName">Name of the artifact.</param>
        /// <param name="trackingSetting">The tracking settings.</param>
        /// <param name="userIdentity">The user identity.</param>
        private void ApplyOrchestrationTracking(
            BtsCatalogExplorer catalog,
            string applicationName,
            string artifactName,
            TrackingSettings trackingSetting,
            string userIdentity)
        {
            // Orchestrations are found by name within the application and, unlike ports, audited
            // under the requested artifact name.
            var o = catalog.Applications[applicationName].Orchestrations[artifactName];
            if (o is not null)
            {
                // Orchestrations use their own enum, OrchestrationTrackingTypes, so the same
                // integer can mean different flags than on a port.
                o.Tracking = (OrchestrationTrackingTypes)trackingSetting.NewTracking;

                string tracking = $"{o.Tracking}";
                if (!string.IsNullOrWhiteSpace(tracking) && _settings.AuditIsEnabled)
                {
                    _sourceManager.Connector.Audit(artifactName, "Orchestration", o.Application.Name,
                        $"Tracking: {tracking}", userIdentity);
                }
            }
        }


        /// <summary>
        /// Applies tracking settings to a pipeline.
        /// </summary>
        /// <param name="catalog">The BizTalk catalog.</param>
        /// <param name="artifactName">Name of the artifact.</param>
        /// <param name="trackingSetting">The tracking settings.</param>
        /// <param name="userIdentity">The user identity.</param>
        private void ApplyPipelineTracking(
            BtsCatalogExplorer catalog,
            string artifactName,
            TrackingSettings trackingSetting,
            string userIdentity)
        {
            // The pipeline is taken from the catalog-wide collection and audited under the name of
            // its owning application.
            var o = catalog.Pipelines[artifactName];
            if (o is not null)
            {
                // Cast to PipelineTrackingTypes, the pipeline-specific flags enum.
                o.Tracking = (PipelineTrackingTypes)trackingSetting.NewTracking;

                string tracking = $"{o.Tracking}";
                if (!string.IsNullOrWhiteSpace(tracking) && _settings.AuditIsEnabled)
                {
                    _sourceManager.Connector.Audit(artifactName, "Orchestration", o.Application.Name,
                        $"Tracking: {tracking}", userIdentity);
                }
            }
        }


        /// <summary>
        /// Enable or Disable tracking for Pipelines.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <param name="status">The status.</param>
        /// <param name="fullTracking"></param>
        /// <returns></returns>
        private bool SavePipelineTracking(string resourceName, string applicationName, Guid correlationId, ExecutedActionMessage status, bool fullTracking)
        {
            // Delegates the catalog work to PipelineHelper.EnableTracking. A true result means
            // tracking was changed and false means it was left as it was.
            var result = PipelineHelper.EnableTracking(resourceName, applicationName, correlationId, this._settings, fullTracking, this._sourceManager);

            // The status messages describe the result as the Default tracking, whatever
            // fullTracking was passed.
            if (result)
            {
                status.StatusOk = true;
                status.Message = $"Pipeline tracking for '{resourceName}' is now set to the Default.";
                return result;
            }

            status.StatusOk = false;
            status.Message = $"Operation was not performed. The Pipeline: '{resourceName}' already has the Default tracking settings.";
            return result;
        }

        #endregion

        #region "API endpoints"

        /// <summary>
        /// PUT /Resource/Actions
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public ApiCollection SaveActiveInstances(string resourceName, string categoryName, string applicationName, string data)
        {
            // Rewrites the three route values in place through ref, so everything below uses the
            // rewritten strings.
            base.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            Collection apiResult = new Collection { Items = new List<Item>() };
            var message = new ExecutedActionMessage { StatusOk = true };

            try
            {

                // The body is parsed twice: once typed, for the four threshold values, and once as
                // a JObject, to read Description.
                CountAndTimeSpanThreshold t = JsonConvert.DeserializeObject<CountAndTimeSpanThreshold>(data);
                JObject jObj = JObject.Parse(data);

                // Loads the whole settings model; the changes below are made to this in-memory
                // copy until it is saved.
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                // Exact ordinal string match on ApplicationName, so names that differ only in case
                // get separate entries.
                var threshold = settingsModel.ActiveInstancesThreshold.SpecificActiveInstancesThreshold.FirstOrDefault(s => s.ApplicationName == applicationName);

                if (threshold == null)
                {
                    threshold = new SpecificInstancesThreshold
                    {
                        ApplicationName = applicationName
                    };

                    settingsModel.ActiveInstancesThreshold.SpecificActiveInstancesThreshold.Add(threshold);
                }

                // The found or new entry is changed in place, so saving settingsModel persists it
                // without a separate write-back.
                threshold.Description = (string)jObj["Description"];
                threshold.ErrorThreshold = t.ErrorThreshold;
                threshold.WarningThreshold = t.WarningThreshold;
                threshold.ErrorTimeSpan = t.ErrorTimeSpan;
                threshold.WarningTimeSpan = t.WarningTimeSpan;

                // Save and Clear local settings file cache
                SaveSettingsAndClearCache(settingsModel);
            }
            catch (Exception e)
            {
                // Returns a 500 from inside the catch, so no success item or templates are
                // produced on failure.
                message.Message = LogFailure($"Action failed for resource '{resourceName}'", e);
                message.StatusOk = false;
                return base.Response_InternalServerError("500", "Exception", message.Message);
            }

            message.Message = "Settings successfully saved";

            // The success response holds a single item carrying the status message.
            apiResult.Items.Add(new Item { Data = message });

            // No changes to templates, but to include scripts for button click actions
            apiResult.Template = GetTemplates(new List<string> { "_CommonScripts", "Tracking" });

            return base.Response_Ok(apiResult);
        }

        /// <summary>
        /// Catches only what SaveThresholdInstances lets through and turns it into a generic 500
        /// response.
        /// </summary>
        public ApiCollection SaveInstances(string resourceName, string categoryName, string applicationName, string data)
        {
            try
            {
                // SaveThresholdInstances handles its own failures and returns a 500 itself, so
                // this catch only sees exceptions thrown outside its try block.
                return this.SaveThresholdInstances(resourceName, categoryName, applicationName, data);
            }
            catch
            {
                var message = new ExecutedActionMessage { StatusOk = false, Message = $"Action failed for Resource '{resourceName}'.\r\nNo Save instance(s) setting action found." };
                return base.Response_InternalServerError("500", "Exception", message.Message);
            }
        }

        /// <summary>
        /// PUT /Resource/BizTalk-Tracking
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="userIdentity"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public ApiCollection SaveBizTalkTracking(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            try
            {
                this.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                var result = new Collection
                {
                    Items = new List<Item>()
                };

                // Starts as a success with "User made no changes"; that text is returned unchanged
                // when nothing was applied.
                var status = new ExecutedActionMessage
                {
                    StatusOk = true,
                    Message = $"User made no changes"
                };

                result.Items.Add(new Item { Data = status });

                // Each entry carries an artifact Id and the client's CurrentTracking and
                // NewTracking values.
                var newTrackingSettings = JsonConvert.DeserializeObject<List<TrackingSettings>>(data);
                // Loads the live artifacts for this resource type; their TrackingValue is what the
                // request is checked against.
                var bizTalkArtifacts = GetBizTalkArtifacts(resourceName);

                // Validate tracking changes
                var validationResult = ValidateTrackingChanges(newTrackingSettings, bizTalkArtifacts, resourceName);
                // A failed check returns before the catalog is opened, so nothing is written and
                // no audit entry is made.
                if (!validationResult.IsValid)
                {
                    status.Message = validationResult.ErrorMessage;
                    status.StatusOk = false;
                    return base.Response_InternalServerError("500", "Exception", status.Message);
                }

                // Apply tracking changes
                var modifiedCount = ApplyTrackingChanges(resourceName, userIdentity, validationResult.TrackingsToModify, bizTalkArtifacts, status);

                // Set final status message
                if (modifiedCount > 0)
                {
                    status.Message = $"Successfully changed tracking for {modifiedCount} {resourceName}";
                    // Clears the source cache only after at least one artifact was handled, so
                    // later reads load the new tracking values.
                    this.InvalidateSourceCache();
                }

                // Response_FromStatus builds the reply from the status object, including the
                // failure fields set on validation or apply errors.
                return Response_FromStatus(status);
            }
            catch (Exception e)
            {
                // Catches the exception rethrown by ApplyTrackingChanges as well as parsing and
                // lookup errors; the reply carries only the fixed message.
                base.LogError("Failed to save tracking", e);
                return Response_FromMessage("Failed to save tracking");
            }
        }


        /// <summary>
        /// Does the same work as SaveActiveInstances for scheduled, retrying, ready-to-run and
        /// dehydrated instances, choosing the settings list by resource name.
        /// </summary>
        private ApiCollection SaveThresholdInstances(string resourceName, string categoryName, string applicationName, string data)
        {
            base.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            Collection apiResult = new Collection { Items = new List<Item>() };
            var message = new ExecutedActionMessage { StatusOk = true };

            try
            {

                CountAndTimeSpanThreshold t = JsonConvert.DeserializeObject<CountAndTimeSpanThreshold>(data);
                JObject jObj = JObject.Parse(data);

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                // Starts with a new instance that belongs to no list. If resourceName matches none
                // of the four names below, the values are written to this detached object, the
                // model is saved unchanged, and the reply still reports success.
                var threshold = new SpecificInstancesThreshold();

                // Each branch looks up the application by an exact ordinal name match in its own
                // list and appends a new entry when none is found.
                if (Strings.Compare(resourceName, "Scheduled instance(s)", true))
                {
                    threshold = settingsModel.ScheduledInstancesThreshold.SpecificScheduledInstancesThreshold.FirstOrDefault(s => s.ApplicationName == applicationName);

                    if (threshold == null)
                    {
                        threshold = new SpecificInstancesThreshold()
                        {
                            ApplicationName = applicationName
                        };
                        settingsModel.ScheduledInstancesThreshold.SpecificScheduledInstancesThreshold.Add(threshold);
                    }
                }
                else if (Strings.Compare(resourceName, "Retrying instance(s)", true))
                {
                    threshold = settingsModel.RetryingInstancesThreshold.SpecificRetryingInstancesThreshold.FirstOrDefault(s => s.ApplicationName == applicationName);

                    if (threshold == null)
                    {
                        threshold = new SpecificInstancesThreshold()
                        {
                            ApplicationName = applicationName
                        };
                        settingsModel.RetryingInstancesThreshold.SpecificRetryingInstancesThreshold.Add(threshold);
                    }
                }
                else if (Strings.Compare(resourceName, "Ready to run instance(s)", true))
                {
                    threshold = settingsModel.ReadyToRunInstancesThreshold.SpecificReadyToRunInstancesThreshold.FirstOrDefault(s => s.ApplicationName == applicationName);

                    if (threshold == null)
                    {
                        threshold = new SpecificInstancesThreshold()
                        {
                            ApplicationName = applicationName
                        };
                        settingsModel.ReadyToRunInstancesThreshold.SpecificReadyToRunInstancesThreshold.Add(threshold);
                    }
                }
                else if (Strings.Compare(resourceName, "Dehydrated orchestration instance(s)", true))
                {
                    threshold = settingsModel.DehydratedInstancesThreshold.SpecificDehydratedInstancesThreshold.FirstOrDefault(s => s.ApplicationName == applicationName);

                    if (threshold == null)
                    {
                        threshold = new SpecificInstancesThreshold()
                        {
                            ApplicationName = applicationName
                        };
                        settingsModel.DehydratedInstancesThreshold.SpecificDehydratedInstancesThreshold.Add(threshold);
                    }
                }

                // A missing "Description" key stores null, the same as in SaveActiveInstances.
                threshold.Description = (string)jObj["Description"];
                threshold.ErrorThreshold = t.ErrorThreshold;
                threshold.WarningThreshold = t.WarningThreshold;
                threshold.ErrorTimeSpan = t.ErrorTimeSpan;
                threshold.WarningTimeSpan = t.WarningTimeSpan;

                // Save and Clear local settings file cache
                SaveSettingsAndClearCache(settingsModel);
            }
            catch (Exception e)
            {
                // The failure text includes the resource name and is what the 500 response carries
                // back to the caller.
                message.Message = LogFailure($"Action failed for resource: '{resourceName}'", e);
                message.StatusOk = false;
                return base.Response_InternalServerError("500", "Exception", message.Message);
            }

            message.Message = "Settings successfully saved";

            apiResult.Items.Add(new Item { Data = message });

            // No changes to templates, but to include scripts for button click actions
            apiResult.Template = GetTemplates(new List<string> { "_CommonScripts", "Tracking" });

            return base.Response_Ok(apiResult);
        }


        #endregion

    }
}
