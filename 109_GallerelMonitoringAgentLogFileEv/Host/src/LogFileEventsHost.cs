using System.ServiceProcess;
using Gallerel.Libraries.Agents.Core;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.LogFileEvents;
using Gallerel.MonitoringAgent.LogFileEvents.Models.Settings;

namespace Gallerel.MonitoringAgent.LogFileEventsHost
{
    /// <summary>
    /// Windows service host of the Log File Events agent, in the Log File Parser host's shape:
    /// settings file, settings upgrade, environment, then the web service host.
    /// </summary>
    public class LogFileEventsHost : MonitorAgentHostServiceBase
    {
        public LogFileEventsHost() : base("Log File Events", typeof(ServiceApi), new ServiceSettings())
        {
        }

        private static void Main() => ServiceBase.Run(new LogFileEventsHost());

        public override void Init()
        {
            VerifyIfSettingsFileExists("SettingsFile");
            var settingsModel = ServiceApi.ReadFromSettingsFileJson<SettingsModel>();
            var version = settingsModel.Version;
            settingsModel = Core.RefreshToLatestVersion(settingsModel);
            if (version != settingsModel.Version)
                ServiceApi.WriteToSettingsFileJson(settingsModel);

            ServiceApi.UpdateServiceSettingsFromModel(ref _settings, settingsModel);
            VerifyEnvironment();
            StartWebServiceHost(typeof(ServiceApi), new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings));
        }
    }
}
