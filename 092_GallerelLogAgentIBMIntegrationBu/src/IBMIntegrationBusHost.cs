/*
 * Runs the log agent as a service. On start it reads the JSON settings file and upgrades it to the
 * latest version through Core. It writes the file back when the version changed or any WMQ source
 * password is not yet protected, then copies the settings into the service settings and builds a
 * Core from them. Stopping stops Core before the base stop. Startup errors are logged and
 * rethrown.
 */
using System;
using System.Linq;
using Gallerel.LogAgent.IBMIntegrationBus;
using Gallerel.LogAgent.IBMIntegrationBus.Models;
using Gallerel.LogAgent.IBMIntegrationBus.Models.Settings;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.Models;

namespace Gallerel.LogAgent.IBMIntegrationBusHost
{
	public partial class IBMIntegrationBusHost : SimpleServiceBase
	{
		private Core _core;
		private IServiceSettings _settings;
		private readonly bool _isUserInteractive;

		public IBMIntegrationBusHost(bool isUserInteractive)
			: base("IBMIntegrationBus")
		{
			_isUserInteractive = isUserInteractive;
			this.InitializeComponent();
		}

		protected override void OnStart(string[] args)
		{
			Init();
		}

		protected override void OnStop()
		{
			// Null-conditional because Init may have thrown before Core was built, leaving _core
			// null.
			_core?.Stop();
			base.OnStop();
		}

		public override void Init()
		{
			try
			{
				this._settings = new ExtendedServiceSettings
				{
					ServiceName = ServiceName,
					IsUserInteractive= _isUserInteractive
				};

				var temporarySettingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

				// Captured before the upgrade so the comparison below can tell whether the
				// upgraded model must be saved.
				var oldVersion = temporarySettingsModel.Version;

				temporarySettingsModel = Core.RefreshToLatestVersion(temporarySettingsModel);

				// Encrypt Password Storage if not already done
				if (temporarySettingsModel.WmqSources != null && temporarySettingsModel.WmqSources.Count > 0)
				{
					if (temporarySettingsModel.WmqSources.Any(w => w.Password.WasProtected == false))
					{
						// If this write happens and the version also changed, the file is written
						// a second time below.
						ServiceApiBase.WriteToSettingsFileJson(temporarySettingsModel);
					}
				}

				// Save to file as its a new version
				if (oldVersion != temporarySettingsModel.Version)
					ServiceApiBase.WriteToSettingsFileJson(temporarySettingsModel);

				// Inject configuration to ServiceSettings
				ServiceApi.UpdateServiceSettingsFromModel(ref this._settings, temporarySettingsModel);

				_core = new Core(ref this._settings);
			}
			catch (System.Configuration.ConfigurationErrorsException coe)
			{
				// The logger gets the settings created at the top of Init, which do not yet hold
				// the file's values if reading or upgrading failed.
				new Log4NetLogger(ref this._settings, null).LogError("Failed to start the service due to a configuration error", coe);
				throw;
			}
			catch (Exception e)
			{
				new Log4NetLogger(ref this._settings, null).LogError("Failed to start the service due to one or more errors", e);
				throw;
			}

		}

		/// <summary>
		/// Hides the base member. It rewrites only Environment and leaves the version unchanged.
		/// </summary>
		public static new void SetEnvironment(string environment)
		{
			var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
			settingsModel.Environment = environment;
			ServiceApiBase.WriteToSettingsFileJson(settingsModel);
		}
	}
}
