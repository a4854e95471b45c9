/*
 * Starts the log file parsing agent. The constructor runs the base controller core, logs the
 * start, and checks the settings file and the environment. It then builds a ServiceApi from the
 * base class's version, API connection, current user and settings, and hands it to
 * StartWebServiceHost. Configuration errors and all other exceptions are logged with separate
 * messages and rethrown, so a failed start makes construction fail.
 */
using Gallerel.MonitoringAgent.LogFileParser.Models;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.MonitoringAgent.LogFileParser
{
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        public Core(ref IServiceSettings settings, bool open = true) : base(typeof(Core), ref settings)
        {
            try
            {
                LogInformation($"Starting up the Monitoring Agent {this._settings.ServiceName}");
                // Verification runs before the API is built, so a bad setup throws before any web
                // host is started.
                VerifyIfSettingsFileExists("SettingsFile");
                VerifyEnvironment();

                // Create API and add to WebServiceHost
                ServiceApi serviceApi = new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings);
                StartWebServiceHost(typeof(ServiceApi), serviceApi, open);
            }
            catch (System.Configuration.ConfigurationErrorsException ex)
            {
                LogError("There is a fatal problem to start the service due to a configuration error", ex);

                // We want consumer to know
                throw ex;
            }
            catch (System.Exception ex)
            {
                LogError("There is a fatal problem to start the service due to one or more errors", ex);

                // We want consumer to know
                throw ex;
            }
        }
    }
}
