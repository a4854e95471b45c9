/*
 * Hosts the SQL monitoring agent. The constructor passes "SQL", the API type and an extended
 * settings object to the base host. Init reads the JSON settings file, upgrades it to the latest
 * version and copies it into _settings. It then starts a web service host around a new API
 * instance. SetEnvironment is a separate static path that only rewrites the Environment value in
 * the same file.
 */
using System;
using Gallerel.Libraries.Agents.Core;
using Gallerel.Libraries.Service;



namespace Gallerel.MonitoringAgent.SQLHost
{
    /// <summary>
    /// Host for Monitoring Agent.
    /// </summary>
    public partial class SQLHost : MonitorAgentHostServiceBase
    {
        public SQLHost() : base("SQL", typeof(SQL.ServiceApi), new SQL.Models.ExtendedServiceSettings())
        {
            InitializeComponent();
        }

        #region Methods

        /// <summary>
        /// Init service host.
        /// </summary>
        public override void Init()
        {
            try
            {
                LogInformation("Init");

                VerifyEnvironment();
                VerifyIfSettingsFileExists("SettingsFile");

                var settings = ServiceApiBase.ReadFromSettingsFileJson<Gallerel.MonitoringAgent.SQL.Models.Settings.SettingsModel>();
                // The version is captured before the refresh so the file is re-saved only when the
                // upgrade actually changed it.
                var oldVersion = settings.Version;

                settings = SQL.ServiceApi.RefreshToLatestVersion(settings);

                if (oldVersion != settings.Version)
                {
                    /* Apparently a newer version of settings file was needed, re-save it */
                    ServiceApiBase.WriteToSettingsFileJson(settings);
                }

                SQL.ServiceApi.UpdateServiceSettingsFromModel(ref _settings, settings);

                // _settings was filled from the refreshed file just above, so the API starts with
                // current values; it and _apiConnection are passed by ref.
                var api = new Gallerel.MonitoringAgent.SQL.ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings);
                StartWebServiceHost(typeof(Gallerel.MonitoringAgent.SQL.ServiceApi), api);
            }
            catch (System.Configuration.ConfigurationErrorsException configurationException)
            {
                // Configuration errors get their own log message; both handlers rethrow, so the
                // caller still sees Init fail.
                LogError("Failed to start the service due to a configuration error",
                    configurationException);

                throw configurationException;
            }
            catch (Exception ex)
            {
                LogError("Failed to start the service due to a error", ex);

                throw ex;
            }
        }

        /// <summary>
        /// Rewrites the whole model with only Environment replaced; no version refresh is applied
        /// on this path.
        /// </summary>
        internal static void SetEnvironment(string environment)
        {
            var settings = ServiceApiBase.ReadFromSettingsFileJson<Gallerel.MonitoringAgent.SQL.Models.Settings.SettingsModel>();

            settings.Environment = environment;

            ServiceApiBase.WriteToSettingsFileJson(settings);
        }

        #endregion
    }
}
