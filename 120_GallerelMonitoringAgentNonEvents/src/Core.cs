/*
 * Starts the Non-Events Monitoring Agent service on top of the base monitor agent core. After the
 * base constructor loads the settings, it logs startup, checks the settings file and environment,
 * and then builds and hosts the web service API. Any failure is logged and rethrown.
 */
using System;
using System.Configuration;

using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.MonitoringAgent.NonEvents
{
	/// <summary>
	/// Core service for Non-Events Monitoring Agent.
	/// </summary>
	public class Core : MonitorAgentWorkItemControllerServiceCore
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Core"/> class.
		/// </summary>
		public Core(ref IServiceSettings settings, bool open = true)
			: base(typeof(Core), ref settings)
		{
			try
			{
				LogInformation($"Starting the Non-Events Monitoring Agent: '{_settings.ServiceName}'.");

				VerifyIfSettingsFileExists("SettingsFile");
				VerifyEnvironment();

				// The API gets the base class's version, connection, user and settings, passing
				// the connection and settings by reference.
				ServiceApi serviceApi = new(_version, ref _apiConnection, _currentUser, ref _settings);
				StartWebServiceHost(typeof(ServiceApi), serviceApi, open);
			}
			catch (ConfigurationErrorsException ex)
			{
				LogError($"Could not start the Non-Events Monitoring Agent service '{_settings.ServiceName}' due to a configuration error. Verify Settings.json and app.config files.", ex);
				// Rethrowing makes construction fail, so no half-started service instance is
				// handed back.
				throw;
			}
			catch (Exception ex)
			{
				LogError($"Could not start the Non-Events Monitoring Agent service '{_settings.ServiceName}' due to an unexpected error. Service version: {_version}", ex);
				throw;
			}
		}
	}
}
