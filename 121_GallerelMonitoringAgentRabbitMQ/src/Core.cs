/*
 * Starts the RabbitMQ monitoring service. The settings file and environment are checked first, and
 * only then is the web API created and hosted. Any failure during these steps is logged and
 * rethrown, so the constructor never returns a half-started service.
 */
using System;
using System.Configuration;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.MonitoringAgent.RabbitMQ
{
	public class Core : MonitorAgentWorkItemControllerServiceCore
	{
		public Core(ref IServiceSettings settings, bool open = true) : base(typeof(Core), ref settings)
		{
			try
			{
				LogInformation("Init");
				// The settings check runs before the API is built, so a missing file stops startup
				// before any host is opened.
				VerifyIfSettingsFileExists("SettingsFile");
				VerifyEnvironment();

				var serviceApi = new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings);
				StartWebServiceHost(typeof(ServiceApi), serviceApi, open);
			}
			catch (ConfigurationErrorsException ex)
			{
				LogError("Failed to start the service due to a configuration error", ex);
				throw ex;
			}
			catch (Exception ex)
			{
				LogError("Failed to start the service due to a error", ex);
				throw ex;
			}
		}
	}
}
