/*
 * Hosts the log file parser monitoring agent as a Windows service on top of a shared monitor-agent
 * host base class. The constructor reads the JSON settings to supply debug output and environment
 * to the base, then sets a default cache time. Init checks the settings file and environment,
 * reloads the settings, upgrades them to the latest version and writes them back only when the
 * version changed, then starts a web service host around a new ServiceApi worker. SetEnvironment
 * rewrites the environment value in the same settings file.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.ServiceProcess;

using Gallerel.Libraries.Agents.Core;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.LogFileParser;
using Gallerel.MonitoringAgent.LogFileParser.Models.Settings;

namespace Gallerel.MonitoringAgent.LogFileParserHost
{
	public class LogFileParserHost : MonitorAgentHostServiceBase
	{
		private IContainer components;
		private ServiceController serviceController1;

		/// <summary>
		/// Each settings read may yield null; the null-conditional and ?? then give debug false and
		/// a null environment instead of throwing.
		/// </summary>
		public LogFileParserHost() : base("Log File Parser", typeof(ServiceApi), new ServiceSettings { EnableDebugOutput = ServiceApi.ReadFromSettingsFileJson<SettingsModel>()?.Debug ?? false, Environment = ServiceApi.ReadFromSettingsFileJson<SettingsModel>()?.Environment })
		{
			this.InitializeComponent();

			// Runs after base construction, so the value 60 replaces whatever default cache time
			// the base set.
			_settings.DefaultCacheTime = 60;
		}

		public override void Init()
		{
			try
			{
				this.LogInformation($"Starting up the Monitoring Agent {_settings.ServiceName}");
				this.VerifyIfSettingsFileExists("SettingsFile");
				this.VerifyEnvironment();

				// A null result here aborts startup through the general catch below, which logs
				// the error and rethrows.
				var settingsModel = ServiceApi.ReadFromSettingsFileJson<SettingsModel>();

				if (settingsModel == null)
				{
					throw new Exception($"There is a problem to read the configuration file (Settings.json). This condition is fatal and also prevents the service from starting. Please review the access rights and review the content of the configuration file.");
				}

				var currentVersion = settingsModel.Version;

				settingsModel = ServiceApi.RefreshToLatestVersion(settingsModel);

				// For example, a stored version that differs from the refreshed one causes a
				// write, while equal versions leave the file untouched.
				if (currentVersion != settingsModel.Version)
				{
					// Updating Setting File with info about version number.
					ServiceApi.WriteToSettingsFileJson(settingsModel);
				}

				// Start the front end: Web API Service.
				var mainWorker = new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings);
				this.StartWebServiceHost(typeof(ServiceApi), mainWorker, true);
			}
			catch (ConfigurationErrorsException e)
			{
				// Fatal error => prevent service from starting
				this.LogError($"There is a fatal problem to start the service due to a configuration error", e);
				// Rethrowing makes the failure stop the service start rather than letting it run
				// without valid configuration.
				throw e;
			}
			catch (Exception e)
			{
				this.LogError($"There is a fatal problem to start the service due to one or more errors", e);
				throw e;
			}
		}

		public static void SetEnvironment(string environment)
		{
			var settingsFile = ServiceApi.ReadFromSettingsFileJson<SettingsModel>();
			// Nothing is written when the settings file cannot be read.
			if (settingsFile == null)
			{
				throw new Exception($"There is a problem to read the configuration file (Settings.json). This condition is fatal and also prevents the service from starting. Please review the access rights and review the content of the configuration file.");
			}
			settingsFile.Environment = environment;
			ServiceApi.WriteToSettingsFileJson(settingsFile);
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		/// <remarks>This method overrides ServiceBase.Dispose(bool).</remarks>
		protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit Dispose call, while the base
			// cleanup runs in both cases.
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.serviceController1 = new ServiceController();
		}
	}
}
