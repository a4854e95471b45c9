/*
 * The start of the ServiceApi and the operations of its contract that no other part holds: the
 * configuration and source routes, the Start/Stop/Restart/Enable/Disable/Enlist/Unenlist
 * operations (single and from an application), the schema view and download, and the cache and
 * settings helpers the other parts call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LazyCache;
using Microsoft.BizTalk.ExplorerOM;
using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi
    {
        /// <summary>
        /// Holds the source and configuration responses under the two keys made in the constructor,
        /// each with a fixed expiry.
        /// </summary>
        private readonly IAppCache _cache = new CachingService();

        /// <summary>
        /// The settings must be an ExtendedServiceSettings, or the cast in the body throws
        /// InvalidCastException.
        /// </summary>
        public ServiceApi(ref SourceManager sourceManager, string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(Core))
        {
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
            // Fresh GUID keys mean the keys of this instance's entries are ones no other instance
            // produces.
            _configurationCacheKey = Guid.NewGuid().ToString();
            _sourceCacheKey = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Stores the metrics manager for this class's later use. It is not set by the constructor,
        /// so it stays null until this is called.
        /// </summary>
        internal void SetMetricsManager(MetricsManager metricsManager) => _metricsManager = metricsManager;

        /// <summary>
        /// Copies the values the running agent reads from the settings file into its service settings.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref IServiceSettings settings, SettingsModel settingsModel)
        {
            // These base values are written for any IServiceSettings. The extended values below
            // are written only when the object is an ExtendedServiceSettings.
            settings.EnableDebugOutput = settingsModel.Debug;
            settings.Environment = settingsModel.Environment;
            settings.ConnectionString = settingsModel.ConnectionString;
            // Sets a static flag, so debug output changes for the whole process and not only for
            // this settings object.
            DebugFlag.DebugMode = settingsModel.Debug;

            // A plain IServiceSettings stops here, with only the four values above applied.
            if (settings is not ExtendedServiceSettings extended) return;

            extended.Enabled = settingsModel.Enabled;
            extended.CultureInfo = settingsModel.CultureInfo;
            extended.CSVDelimiter = settingsModel.CSVDelimiter;
            extended.HighAvailabilityNodeName = settingsModel.HighAvailabilityNodeName;
            extended.UseMonitorAgentDatabase = settingsModel.UseMonitorAgentDatabase;
            extended.MonitorAgentConnectionString = settingsModel.MonitorAgentConnectionString;
            extended.DaysToKeepSuspendedHistory = settingsModel.DaysToKeepSuspendedHistory;
            extended.DaysToKeepAudits = settingsModel.DaysToKeepAudits;
            extended.AuditIsEnabled = settingsModel.AuditIsEnabled;
            extended.UseDetailedDescription = settingsModel.UseDetailedDescription;
            extended.HostLookupIPv4 = settingsModel.HostLookupIPv4;
            extended.InstancesByService = settingsModel.SuspendedInstancesByService;
            extended.SuspendedMessagesBodyVisibility = settingsModel.SuspendedMessagesBodyVisibility;
            extended.SuspendedMessagesContextVisibility = settingsModel.SuspendedMessagesContextVisibility;
            extended.PipelineWarnForMissingTracking = settingsModel.PipelineWarnForMissingTracking;
            extended.PipelineWarnForFullTracking = settingsModel.PipelineWarnForFullTracking;
            extended.SuspendedInstancesThreshold = settingsModel.SuspendedInstancesThreshold;
            extended.ActiveInstancesThreshold = settingsModel.ActiveInstancesThreshold;
            extended.DehydratedInstancesThreshold = settingsModel.DehydratedInstancesThreshold;
            extended.RetryingInstancesThreshold = settingsModel.RetryingInstancesThreshold;
            extended.ScheduledInstancesThreshold = settingsModel.ScheduledInstancesThreshold;
            extended.ReadyToRunInstancesThreshold = settingsModel.ReadyToRunInstancesThreshold;
            extended.ApplicationFilters = settingsModel.ApplicationFilters;
            extended.ResourceFilters = settingsModel.ResourceFilters;
            extended.HealthCheckConfiguration = settingsModel.HealthCheckConfiguration;
            extended.Tracking = settingsModel.Tracking;
            // All the values are assigned by reference, so the running settings and the model
            // share the same threshold and filter objects.
            extended.SqlCommandTimeoutSeconds = settingsModel.SqlCommandTimeoutSeconds;
        }

        #region IBaseContract

        public Source Source()
        {
            // An unauthenticated call returns the unauthorized source response without touching
            // the cache.
            if (!IsAuthenticated())
                return Source_Unauthorized();

            // The first call, or the first call after expiry or after InvalidateSourceCache, asks
            // the source manager. Calls within DefaultCacheTime seconds get the cached object.
            var source = _cache.GetOrAdd(_sourceCacheKey, () => _sourceManager.GetSource(), DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));

            return Source_Ok_WithEtag(source);
        }

        public override ApiCollection Configuration()
        {
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                // The configuration comes from the cache when it is there. Otherwise
                // GetCollectionConfiguration reads the settings file and the result is cached for
                // DefaultCacheTime seconds.
                return Response_Ok(CreateCollection_SingleOk(_cache.GetOrAdd(_configurationCacheKey, GetCollectionConfiguration, DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime))));
            }
            catch (Exception ex)
            {
                // Any failure, including a bad settings file, is logged and becomes a 500
                // response.
                return Response_InternalServerError("500", "Error", LogFailure("There is a problem to fetch the Configuration", ex));
            }
        }

        public override ApiCollection SaveConfiguration(string configuration)
        {
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                // Malformed JSON throws and ends up as a 500 below. Only an empty body or the
                // literal null gives the 400 on the next line.
                var settingsModel = JsonConvert.DeserializeObject<SettingsModel>(configuration);
                if (settingsModel == null)
                    return Response_BadRequest("400", "Settings Conversion Error", "Provide valid configuration settings. Settings model cannot be empty or null.");

                // The model is brought to the latest settings version before it is written, so the
                // file always holds the current layout.
                SaveSettingsAndClearCache(Core.RefreshToLatestVersion(settingsModel));

                // The configuration cache was just cleared, so this rebuilds the response from the
                // file that was written.
                return Response_Ok(CreateCollection_SingleOk(_cache.GetOrAdd(_configurationCacheKey, GetCollectionConfiguration, DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime))));
            }
            catch (Exception ex)
            {
                return Response_InternalServerError("500", "Error while saving settings", LogFailure("There is a problem to save the configuration", ex));
            }
        }

        private RemoteConfiguration GetCollectionConfiguration()
        {
            // Reads the file fresh on each cache miss and brings it to the latest version. The
            // stored file itself is not rewritten here.
            var settingsModel = Core.RefreshToLatestVersion(ReadFromSettingsFileJson<SettingsModel>());

            return new RemoteConfiguration
            {
                Settings = JsonConvert.SerializeObject(settingsModel, Formatting.None),
                Schema = RemoteConfigJsonHelper.GetSchema(_settings.HighAvailability)
            };
        }

        /// <summary>
        /// Writes the settings file, takes the new values into the running settings and drops the
        /// cached configuration and source.
        /// </summary>
        private void SaveSettingsAndClearCache(SettingsModel settingsModel)
        {
            // The file is written first, so a write failure throws before the running settings or
            // the cache change.
            WriteToSettingsFileJson(settingsModel);

            // A local variable of the interface type is needed to pass by ref. The settings object
            // is changed in place, so _settings sees the new values.
            IServiceSettings settings = _settings;
            UpdateServiceSettingsFromModel(ref settings, settingsModel);

            // Both cached entries are dropped, so the next Configuration or Source call reflects
            // the saved settings.
            _cache.Remove(_configurationCacheKey);
            InvalidateSourceCache();
        }

        private void InvalidateSourceCache() => _cache.Remove(_sourceCacheKey);

        #endregion

        #region Start, Stop, Enable, Disable, Enlist, Unenlist

        public ApiCollection Start(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
            => ExecuteVerb("Start", resourceName, categoryName, applicationName, userIdentity, data);

        public ApiCollection Stop(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
            => ExecuteVerb("Stop", resourceName, categoryName, applicationName, userIdentity, data);

        /// <summary>
        /// Stops the resource and starts it again when the stop succeeded.
        /// </summary>
        public ApiCollection Restart(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            // Stop runs with the same arguments, and its first collection item is read as the
            // status of the stop.
            var stopped = Stop(resourceName, categoryName, applicationName, userIdentity, data);
            var status = stopped.Collection?.Items?.FirstOrDefault()?.Data as Libraries.Service.Models.ExecutedActionMessage;

            // Only a stop that reports StatusOk false ends the restart. When the result carries no
            // ExecutedActionMessage, for example on an unauthorized or validation response, Start
            // still runs.
            return status != null && !status.StatusOk ? stopped : Start(resourceName, categoryName, applicationName, userIdentity, data);
        }

        public ApiCollection Enable(string resourceName, string categoryName, string applicationName, string userIdentity)
            => ExecuteVerb("Enable", resourceName, categoryName, applicationName, userIdentity, null);

        public ApiCollection Disable(string resourceName, string categoryName, string applicationName, string userIdentity)
            => ExecuteVerb("Disable", resourceName, categoryName, applicationName, userIdentity, null);

        public ApiCollection Enlist(string resourceName, string categoryName, string applicationName, string userIdentity)
            => ExecuteVerb("Enlist", resourceName, categoryName, applicationName, userIdentity, null);

        public ApiCollection Unenlist(string resourceName, string categoryName, string applicationName, string userIdentity)
            => ExecuteVerb("Unenlist", resourceName, categoryName, applicationName, userIdentity, null);

        public ApiCollection StartFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
            => ExecuteStartStopAction("Start", resourceName, categoryName, applicationName, userIdentity, data);

        public ApiCollection StopFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
            => ExecuteStartStopAction("Stop", resourceName, categoryName, applicationName, userIdentity, data);

        public ApiCollection UnenlistFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
            => ExecuteStartStopAction("Unenlist", resourceName, categoryName, applicationName, userIdentity, data);

        /// <summary>
        /// Validates the route values and the catalog, then hands the verb's target states to Execute.
        /// </summary>
        private ApiCollection ExecuteVerb(string verb, string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            // Unauthenticated calls return before the route values are decoded or the catalog is
            // touched.
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // Decodes the three route values in place, before they are validated and used as
            // names.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // A non-null result is the error response to return as it is.
            var validation = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (validation != null)
                return validation;

            // Throws ArgumentOutOfRangeException for a verb other than the six known ones. The
            // public methods pass only known verbs.
            var (portStatus, orchestrationStatus, enable) = TargetStates(verb);

            // Each call gets a new GUID, so every executed action has its own identifier.
            return Execute(resourceName, categoryName, applicationName, portStatus, orchestrationStatus, enable, Guid.NewGuid(), userIdentity, data);
        }

        /// <summary>
        /// The port, orchestration and on/off states a verb asks for: Start runs, Stop keeps the
        /// artifact enlisted, Enlist enlists without starting, Unenlist unbinds.
        /// </summary>
        internal static (PortStatus PortStatus, OrchestrationStatus OrchestrationStatus, bool Enable) TargetStates(string verb)
        {
            switch (verb)
            {
                case "Start":
                // Enable asks for the same states as Start, Enlist the same as Stop, and Disable
                // the same as Unenlist.
                case "Enable":
                    return (PortStatus.Started, OrchestrationStatus.Started, true);
                case "Stop":
                case "Enlist":
                    return (PortStatus.Stopped, OrchestrationStatus.Enlisted, false);
                case "Unenlist":
                case "Disable":
                    return (PortStatus.Bound, OrchestrationStatus.Unenlisted, false);
                default:
                    throw new ArgumentOutOfRangeException(nameof(verb), verb, "Unknown operation");
            }
        }

        /// <summary>
        /// Runs the verb on each resource that data lists (a JSON array of names, or of objects
        /// with a Name), in the category and application of the route.
        /// </summary>
        private ApiCollection ExecuteStartStopAction(string verb, string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            List<string> names;
            try
            {
                // Example: data ["A", {"Name":"B"}, ""] gives the names A and B; blank names are
                // dropped. Empty data runs the verb on the route's own resource.
                names = string.IsNullOrWhiteSpace(data)
                    ? new List<string> { resourceName }
                    : Newtonsoft.Json.Linq.JToken.Parse(data).Select(t => t.Type == Newtonsoft.Json.Linq.JTokenType.String ? (string)t : (string)t["Name"]).Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
            }
            catch (Exception)
            {
                // A parse failure, or a token whose name can't be read, is caught here because
                // ToList runs inside the try. It returns bad input before any verb runs.
                return Response_BadInput();
            }

            var messages = new List<Libraries.Service.Models.ExecutedActionMessage>();
            foreach (var name in names)
            {
                // Each name goes through ExecuteVerb with its own authentication, decoding and
                // validation. data is not passed on per name.
                var result = ExecuteVerb(verb, name, categoryName, applicationName, userIdentity, null);
                // A result whose first item is not an ExecutedActionMessage, such as a validation
                // error response, is counted as a failure for that name.
                var message = result.Collection?.Items?.FirstOrDefault()?.Data as Libraries.Service.Models.ExecutedActionMessage
                              ?? new Libraries.Service.Models.ExecutedActionMessage { StatusOk = false, Message = $"{verb} failed for '{name}'" };
                messages.Add(message);
            }

            // The combined result is OK only if every name succeeded, and the messages are joined
            // one per line. An array with no usable names gives StatusOk true and an empty
            // message.
            return Response_FromStatus(new Libraries.Service.Models.ExecutedActionMessage
            {
                StatusOk = messages.All(m => m.StatusOk),
                Message = string.Join(Environment.NewLine, messages.Select(m => m.Message))
            });
        }

        #endregion

        #region Instances and schemas

        /// <summary>
        /// Forwards with 0 and null for the three remaining arguments of the wider overload.
        /// </summary>
        public ApiCollection ManageInstances(string resourceName, string categoryName, string applicationName, int page)
            => ManageInstances(resourceName, categoryName, applicationName, page, 0, null, null);

        public ApiCollection ViewSchema(string resourceName, string categoryName, string applicationName, string data)
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                // Null when the application or the schema is not found, which gives the 404 below.
                var schema = FindSchema(resourceName, applicationName);
                if (schema == null)
                    return Response_NotFound("404", "Schema not found", $"Schema: {resourceName} not found.");

                // Returns the schema's full name, its description and its XML content as Content.
                return OkSingle(new { schema.FullName, schema.Description, Content = schema.XmlContent });
            }
            catch (Exception ex)
            {
                return Response_FromMessage(LogFailure($"There is a problem to read the schema '{resourceName}'", ex));
            }
        }

        public ApiCollection DownloadSchema(string resourceName, string categoryName, string applicationName, string identifier)
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                var schema = FindSchema(resourceName, applicationName);
                if (schema == null)
                    return Response_NotFound("404", "Schema not found", $"Schema: {resourceName} not found.");

                // The file is named after the schema's full name with an .xsd suffix and holds its
                // content as UTF-8. A schema with null content gives an empty file.
                return OkSingle(CreateFileTransfer(schema.FullName + ".xsd", "application/xml", Encoding.UTF8.GetBytes(schema.XmlContent ?? string.Empty)));
            }
            catch (Exception ex)
            {
                // Catalog and read failures are logged and returned as a message response, not as
                // a 500.
                return Response_FromMessage(LogFailure($"There is a problem to download the schema '{resourceName}'", ex));
            }
        }

        private Schema FindSchema(string resourceName, string applicationName)
        {
            // Opens a new catalog connection on each lookup and disposes of it when the method
            // returns.
            using var catalog = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString };

            // The null-conditional makes a missing application give null rather than throw.
            return catalog.Applications[applicationName]?.Schemas[resourceName];
        }

        #endregion
    }
}
