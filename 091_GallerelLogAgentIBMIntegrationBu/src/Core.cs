/*
 * Turns the extended service settings into background polling jobs: the constructor builds one
 * IBMIntegrationBusWorkItem per enabled WMQ source, registers it with the inherited
 * workItemController, and starts them all; Stop halts them. RefreshToLatestVersion upgrades a
 * SettingsModel in chained steps, each matching the current Version through Compare and then
 * setting the next Version, so a "1.0" model passes all three steps in one call. On every call it
 * also checks the cipher spec and key repository folder of each SSL-enabled source, logging and
 * rethrowing on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Service.Core;
using Gallerel.Libraries.Service.Models;
using Gallerel.LogAgent.IBMIntegrationBus.Models;
using Gallerel.LogAgent.IBMIntegrationBus.Models.Settings;
using Gallerel.LogAgent.IBMIntegrationBus.WorkItems;

using Gallerel.Libraries.IBM.MQ.Models;
using log4net;

namespace Gallerel.LogAgent.IBMIntegrationBus
{
    /// <summary>
    ///     Main Class for the Service
    /// </summary>
    public class Core : WorkItemControllerServiceCore
    {
        /// <summary>
        ///     _log for this class
        /// </summary>
        private static readonly ILog _log =
            LogManager.GetLogger("Core");

        /// <summary>
        ///     Constructor
        /// </summary>
        public Core(ref Gallerel.Libraries.Service.Contracts.IServiceSettings settings) : base(typeof(Core), ref settings)
        {
            // The cast throws InvalidCastException unless the passed settings are an
            // ExtendedServiceSettings.
            ExtendedServiceSettings _currentSettings = (ExtendedServiceSettings)settings;

            LogDebug("Init");
            
            // 2 Retrieve ExtendedSettings
            foreach (WmqSource eachConfiguration in _currentSettings.WmqSources.Where(s => s.Enabled))
            {
                // The polling interval is held to 30..300 seconds before conversion to
                // milliseconds: 10 becomes 30, 600 becomes 300, 60 stays 60.
                int checkForNew = eachConfiguration.PollingInterval;
                if (checkForNew < 30)
                {
                    checkForNew = 30;
                }
                else if (checkForNew > 300)
                {
                    checkForNew = 300;
                }

                // 3 Start WorkItem for this config
                IBMIntegrationBusWorkItem item = new(TimeHelper.SecondsToMilliseconds(checkForNew), _currentUser,
                    ref _settings, null, eachConfiguration);

                // 4 Start background service
                workItemController.AddWorkItem(item, true);
            }

            // Runs after the loop, so it starts every work item added above; with no enabled
            // sources nothing was added.
            workItemController.StartAll();
        }

        /// <summary>
        ///     Logs debug output if enabled by the service.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        private void LogDebug(string msg)
        {
            // Debug lines are written only when the service settings turn debug output on.
            if (_settings.EnableDebugOutput)
            {
                _log.Debug(msg);
            }
        }



        /// <summary>
        ///     Stop this instance.
        /// </summary>
        public void Stop()
        {
            // Stops every work item that the constructor started.
            workItemController.StopAll();
        }

        #region Static Methods

        /// <summary>
        /// Refreshes all relevant WMQ Source properties to latest.
        /// </summary>
        /// <param name="settingsModel">Current SettingsModel</param>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // Replaces a missing list with an empty one, so the loops and ForEach calls below do
            // not throw on null.
            settingsModel.WmqSources ??= new List<WmqSource>();

            if (settingsModel.Version.Compare("1.0"))
            {
                // Sources
                if (settingsModel.WmqSources != null)
                {
                    foreach (WmqSource service in settingsModel.WmqSources)
                    {
                        // Sources from a 1.0 model get an empty BadMessages object where none was
                        // set.
                        service.BadMessages ??= new BadMessages();
                    }
                }

                settingsModel.Version = "1.1";
            }


            if (settingsModel.WmqSources != null)
            {
                // This check is not tied to a Version step, so it runs on every refresh, for
                // sources with UseSSL set only.
                foreach (var eachConfiguration in settingsModel.WmqSources.Where(w => w.UseSSL))
                {
                    {
                        // 1 Check CipherSpecEnum
                        if (!string.IsNullOrWhiteSpace(eachConfiguration.SSLCipherSpec))
                        {
                            try
                            {
                                // The parsed value is discarded; Enum.Parse serves only to throw
                                // when the text names no CipherSpecEnum member.
                                var cipherSpecEnum =
                                    (CipherSpecEnum)Enum.Parse(typeof(CipherSpecEnum), eachConfiguration.SSLCipherSpec);
                            }
                            catch (Exception ex)
                            {
                                _log.Error($"SSLCipherSpec '{eachConfiguration.SSLCipherSpec}' is not acceptable for configuration '{eachConfiguration.Name}'. Please review the documentation, adjust the setting and start again.", ex);
                                throw ex;
                            }
                        }

                        // 2 Check SSL Key repository folder
                        if (!string.IsNullOrWhiteSpace(eachConfiguration.SSLKeyRepository))
                        {
                            try
                            {
                                // Only the folder part of the path is checked; a bare file name
                                // yields an empty folder name, which Directory.Exists reports as
                                // missing.
                                if (!Directory.Exists(Path.GetDirectoryName(eachConfiguration.SSLKeyRepository)))
                                {
                                    throw new Exception("There is a problem with the path to the IBM SSL Key repository.");
                                }
                            }
                            catch (Exception ex)
                            {
                                _log.Error($"Folder '{eachConfiguration.SSLKeyRepository}' does not exist and/or is not accessible for configuration '{eachConfiguration.Name}'. Please review the path and access rights, adjust the setting and start again.", ex);
                                // Rethrowing leaves settings loading to fail rather than go on
                                // with a bad SSL source.
                                throw;
                            }
                        }
                    }
                }
            }

            if (settingsModel.Version.Compare("1.1"))
            {
                // Every source gets 60 seconds regardless of its earlier interval.
                settingsModel.WmqSources?.ForEach(s => s.PollingInterval = 60);

                settingsModel.Version = "1.2";
            }
            
            // Fix missing s.DefaultMessageTypeName names
            if (settingsModel.Version.Compare("1.2"))
            {
                // The 1.2 step overwrites Enabled, DefaultLogStatusCode and DefaultMessageTypeName
                // on every source, not only on those missing a value.
                settingsModel.WmqSources?.ForEach(s => s.Enabled = true);

                settingsModel.WmqSources?.ForEach(s => s.DefaultLogStatusCode = -1);
                settingsModel.WmqSources?.ForEach(s => s.DefaultMessageTypeName = "Monitoring Event");

                settingsModel.Version = "1.3";
            }

            // The same instance passed in is changed in place and returned.
            return settingsModel;
        }

        #endregion
    }
}
