/*
 * Finds the monitoring configuration entry that covers one process on one atom. The public lookup
 * checks its inputs, scans the configured entries and hands the test for each entry to a private
 * matcher, which compares the atom name, process name and folder path of each process-specific
 * item. Failures are logged and rethrown.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Models;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Helpers
{
    public static class SettingsServiceHelper
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger("Gallerel Monitoring Agent - (SettingsServiceHelper)");

        public static BoomiMonitoring GetBoomiConfigurationForSpecificProcess(ISettingsService<SettingsModel> _settingsService, string resourceName, Atom selectedAtom, string processFolderFullPath)
        {
            try
            {
                BoomiMonitoring boomi = null;

                // Without a settings service, an atom or a resource name, no search runs and null
                // is returned; the folder path is not checked here.
                if (_settingsService != null &&
                    selectedAtom != null &&
                    !string.IsNullOrEmpty(resourceName))
                {
                    // Entries without process specifics are skipped before the matcher runs,
                    // because the matcher enumerates that collection; when several entries match,
                    // the first one wins.
                    boomi = _settingsService.CurrentValue.Boomies.FirstOrDefault(b =>
                                                                                                b.BoomiProcessSpecifics != null &&
                                                                                                BoomiProcessSpecifics(b, resourceName, selectedAtom, processFolderFullPath));
                }

                return boomi;
            }
            catch
            {
                _logger.Error($"GetBoomiMonitoringFromSettings. Failed to get Boomi from settingsService.");
                // A bare throw keeps the original exception and its stack trace after logging.
                throw;
            }
        }

        private static bool BoomiProcessSpecifics(BoomiMonitoring b, string resourceName, Atom selectedAtom, string processFolderFullPath)
        {
            var found = false;

            // The joined summary of every specific is built only when debug logging is on, so
            // other runs skip that string work for each entry.
            if (_logger.IsDebugEnabled)
            {
                var boomiSpecifics = string.Join(", ", b.BoomiProcessSpecifics.Select(bps => $"AtomName: {bps.AtomName}, Name: {bps.Name}, FolderFullPath: {bps.FolderFullPath}"));

                _logger.Debug($"BoomiProcessSpecifics. resourceName: {resourceName}, selectedAtom.Name: {selectedAtom.Name}, processFolderFullPath: {processFolderFullPath}; BoomiSpecific are: {boomiSpecifics}");
            }

            // All three fields must match on the same specific; only the atom-name comparison
            // passes the extra true flag to Strings.Compare.
            found = b.BoomiProcessSpecifics.Any(bps =>
                                                                    Strings.Compare(bps.AtomName, selectedAtom.Name, true) &&
                                                                    Strings.Compare(bps.Name, resourceName) &&
                                                                    Strings.Compare(bps.FolderFullPath, processFolderFullPath));

            return found;
        }
    }
}
