/*
 * Starts the file-folder monitoring agent service. The constructor logs the start and checks that
 * the file named by the "SettingsFile" key exists. It then checks the environment, and only after
 * both checks does it build the service API and host it. Any failure is logged and rethrown, so
 * construction never returns a half-started instance.
 */
using System;
using System.Configuration;
using Gallerel.Libraries.Contracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Agents;

namespace Gallerel.MonitoringAgent.FileFolder
{
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        public Core(ref IServiceSettings settings, bool open = true) : base(typeof(Core), ref settings)
        {
            try
            {
                LogInformation($"Starting the Monitoring Agent {_settings.ServiceName}");
                VerifyIfSettingsFileExists("SettingsFile");
                VerifyEnvironment();

                // The API gets the base class's connection and settings variables by reference, so
                // it works on the same objects the core holds.
                var serviceApi = new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings);
                StartWebServiceHost(typeof(ServiceApi), serviceApi, open);
            }
            catch (ConfigurationErrorsException e)
            {
                LogError("Failed to start the service due to a configuration error", e);
                throw e;
            }
            catch (Exception e)
            {
                LogError("Failed to start the service due to one or more errors", e);
                throw e;
            }
        }
    }
}
