using System;
using System.Collections.Generic;
using System.Configuration;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.WebServices.Models;
using Gallerel.MonitoringAgent.WebServices.WorkerItems;

namespace Gallerel.MonitoringAgent.WebServices
{
    /// <summary>
    /// Starts the agent: the source manager over the configured web services, the API host, the
    /// coordinator that gives each enabled web service its own request work item, and the metrics
    /// work item.
    /// </summary>
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        /// <summary>
        /// The settings version RefreshToLatestVersion brings a model to.
        /// </summary>
        public const string LatestVersion = "1.6";

        private SourceManager _sourceManager;

        /// <summary>
        /// open is passed straight to StartWebServiceHost: the IIS host opens the host itself.
        /// </summary>
        public Core(ref IServiceSettings settings, bool open = true) : base(typeof(Core), ref settings)
        {
            try
            {
                LogInformation("Init");
                VerifyIfSettingsFileExists("SettingsFile");
                VerifyEnvironment();

                _sourceManager = new SourceManager(ref _settings);
                _sourceManager.Init();

                var serviceApi = new ServiceApi(ref _sourceManager, _version, ref _apiConnection, _currentUser, ref _settings);
                StartWebServiceHost(typeof(ServiceApi), serviceApi, open);

                // The coordinator runs at once, so each web service gets its first request at
                // start; later runs pick up the services a saved configuration added or removed.
                var coordinator = new WebRequestCoordinatorWorkerItem(ref _sourceManager, TimeHelper.SecondsToMilliseconds(5), _currentUser, ref _settings);
                workItemController.AddWorkItem(coordinator, true);

                // Metrics keep one slot a minute.
                var metrics = new MetricsWorkerItem(ref _sourceManager, TimeHelper.SecondsToMilliseconds(60), _currentUser, ref _settings);
                workItemController.AddWorkItem(metrics);

                workItemController.StartAll();
            }
            catch (ConfigurationErrorsException ex)
            {
                LogError("Failed to start the service due to a configuration error", ex);
                throw;
            }
            catch (Exception ex)
            {
                LogError("Failed to start the service due to an error", ex);
                throw;
            }
        }

        /// <summary>
        /// Fills the lists and sections a settings file may lack, so the rest of the agent can walk
        /// them, and stamps the latest version.
        /// </summary>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            settingsModel.Applications = settingsModel.Applications ?? new List<Application>();
            settingsModel.WebServices = settingsModel.WebServices ?? new List<WebService>();

            foreach (var webService in settingsModel.WebServices)
            {
                webService.Request = webService.Request ?? new Request();
                webService.Request.Headers = webService.Request.Headers ?? new List<RequestHeader>();
                webService.Request.QueryParams = webService.Request.QueryParams ?? new List<QueryParam>();
                webService.Response = webService.Response ?? new Response();
                webService.Response.BodyEvaluations = webService.Response.BodyEvaluations ?? new List<BodyEvaluation>();
            }

            settingsModel.Version = LatestVersion;
            return settingsModel;
        }

        /// <summary>
        /// Closes the API host first, then stops the work items.
        /// </summary>
        public void Stop()
        {
            if (_webServiceHost != null)
            {
                _webServiceHost.Close();
                _webServiceHost = null;
            }

            workItemController.StopAll();
        }
    }
}
