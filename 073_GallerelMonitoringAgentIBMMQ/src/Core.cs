/*
 * Starts the IBM MQ monitoring service and upgrades its settings model. The constructor runs
 * startup checks in order (settings file, environment, MQ client assembly), then builds a
 * ServiceApi from base-class state and hosts it as a web service. Any failure is logged and
 * rethrown, so construction fails. RefreshToLatestVersion is a static pass that walks a settings
 * model through version steps up to 1.6, fills in missing lists, and rejects bad SSL settings by
 * throwing. GetAmqmdnetVersion reads the informational version of the assembly that defines
 * MQQueueManager.
 */
using IBM.WMQ;
using log4net;
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Service.Contracts;
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.ServiceModel;

namespace Gallerel.MonitoringAgent.IBMMQ
{
    /// <summary>
    /// Service main class
    /// </summary>
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        /// <summary>
        /// Static because the static RefreshToLatestVersion has no instance through which to reach
        /// LogError.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Core");
        /// <summary>
        /// Constructor
        /// </summary>
        public Core(ref IServiceSettings settings, bool open = true) : base(typeof(Core), ref settings)
        {
            try
            {
                LogInformation($"Starting the Gallerel IBM MQ Monitoring Agent: '{_settings.ServiceName}'");
                // These checks run before the API is built, so a missing settings file, a bad
                // environment or an MQ client that cannot be loaded stops startup before any web
                // host is started.
                VerifyIfSettingsFileExists("SettingsFile");
                VerifyEnvironment();
                VerifyAmqmdnetVersion();     

                var api = new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings);

                StartWebServiceHost(typeof(ServiceApi), api, open);
            }
            catch (ConfigurationErrorsException configurationErrorException)
            {
                // Configuration errors are caught first so they get their own message. Both
                // handlers use a bare throw, so the caller sees the original exception and stack.
                LogError("Failed to start the service due to a configuration error", configurationErrorException);
                throw;
            }
            catch (Exception createserviceException)
            {
                LogError("Failed to start the service due to an error", createserviceException);
                throw;
            }
        }

        #region Helpers

        /// <summary>
        /// Verify that amqmdnet is copied correctly
        /// </summary>
        public void VerifyAmqmdnetVersion()
        {
            try
            {
                var amqmdnetVersionString = GetAmqmdnetVersion();
                LogInformation("amqmdnet file version : " + amqmdnetVersionString);
            }
            catch (Exception loadException)
            {
                // Logs the install hint and rethrows. The constructor's general handler then logs
                // the same exception again, and startup fails.
                LogError("Could not load amqmdnet.dll, make sure that the DLL from the IBM MQ client is installed on the server!", loadException);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Refresh Settings Model to correct version that we support.
        /// </summary>
        /// <param name="settingsModel"></param>
        /// <returns></returns>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // Upgrades from 1.0 to 1.1
            if (settingsModel.Version.Compare("1.0"))
            {
                // The steps run in sequence, and each writes the version that the next step tests,
                // so one call can carry an old file through several upgrades up to 1.6.
                settingsModel.Version = "1.1";
            }

            if (settingsModel.QueueManagers == null)
            {
                // Created before the per-manager loops below, which would otherwise throw on a
                // null list.
                settingsModel.QueueManagers = new System.Collections.Generic.List<QueueManager>();
            }

            // Upgrade from 1.1 to 1.2, NEW property FilterSystemEnabled
            if (settingsModel.Version.Compare("1.1"))
            {
                settingsModel.Version = "1.2";
                foreach (var queueManager in settingsModel.QueueManagers)
                {
                    queueManager.FilterSystemEnabled = true;

                }
            }

            if (settingsModel.Version.Compare("1.2"))
            {
                settingsModel.Version = "1.3";

                foreach (var queueManager in settingsModel.QueueManagers)
                {
                    queueManager.Enabled = true;
                }
            }

            if (settingsModel.Version.Compare("1.3"))
            {
                settingsModel.Version = "1.4";

                foreach (var queueManager in settingsModel.QueueManagers)
                {
                    queueManager.PollTimeout = 110;
                }
            }

            foreach (var queueManager in settingsModel.QueueManagers)
            {
                // Filled in for every manager whatever the version, because the 1.6 step below
                // iterates ExcludeFilters.
                if (queueManager.ExcludeFilters == null)
                {
                    queueManager.ExcludeFilters = new System.Collections.Generic.List<ExcludeFilter>();
                }
            }

            if (settingsModel.Version.Compare("1.4"))
            {
                settingsModel.Version = "1.5";
            }

            // Verify SSL Parameters
            if (settingsModel.QueueManagers != null)
            {
                // The SSL checks run on every call, not only during an upgrade, and only for
                // managers with UseSSL set. A failure throws out of the method.
                foreach (var queueManager in settingsModel.QueueManagers.Where(w => w.UseSSL))
                {
                    if (!String.IsNullOrWhiteSpace(queueManager.SSLCipherSpec))
                    {
                        try
                        {
                            // Only whether parsing succeeds matters. The value must name a
                            // CipherSpecEnum member, otherwise Enum.Parse throws and the error is
                            // logged and rethrown.
                            _ = (Gallerel.Libraries.IBM.MQ.Models.CipherSpecEnum)Enum.Parse(typeof(Gallerel.Libraries.IBM.MQ.Models.CipherSpecEnum), queueManager.SSLCipherSpec);
                        }
                        catch (Exception parseException)
                        {
                            _log.Error($"SSLCipherSpec '{queueManager.SSLCipherSpec}' is not acceptable for configuration '{queueManager.Name}'. Please review the documentation, adjust the setting and start again.", parseException);
                            throw;
                        }
                    }

                    if (!String.IsNullOrWhiteSpace(queueManager.SSLKeyRepository))
                    {
                        try
                        {
                            // Only the containing directory is checked, not the file. A bare name
                            // such as 'key.kdb' yields an empty directory, which fails the Exists
                            // test and lands in the catch below.
                            var path = System.IO.Path.GetDirectoryName(queueManager.SSLKeyRepository);

                            if (!System.IO.Directory.Exists(path))
                            {
                                throw new Exception("There is a problem with the path to the IBM SSL Key repository.");
                            }
                        }
                        catch (Exception pathException)
                        {
                            _log.Error($"File '{queueManager.SSLKeyRepository}' does not exist and/or is not accessible for configuration '{queueManager.Name}'. Please review the path and access rights, adjust the setting and start again.", pathException);
                            throw;
                        }
                    }
                }
            }

            // Upgrade from 1.5 to 1.6
            if (settingsModel.Version.Compare("1.5"))
            {
                // Set FilterEnabled to true
                foreach (var queueManager in settingsModel.QueueManagers)
                {
                    foreach (var filter in queueManager.ExcludeFilters)
                    {
                        // Filters loaded before 1.6 are switched on explicitly. The list is
                        // non-null here thanks to the fill-in above.
                        filter.Enabled = true;
                    }
                }

                settingsModel.Version = "1.6";
            }

            return settingsModel;
        }

        private string GetAmqmdnetVersion()
        {
            // Takes the first AssemblyInformationalVersionAttribute. If the assembly has none, or
            // cannot be loaded, the exception surfaces inside VerifyAmqmdnetVersion's try and is
            // logged as a load failure.
            return ((AssemblyInformationalVersionAttribute)Assembly.GetAssembly(typeof(MQQueueManager)).
                GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), true)[0])
                .InformationalVersion;
        }
    }
}
