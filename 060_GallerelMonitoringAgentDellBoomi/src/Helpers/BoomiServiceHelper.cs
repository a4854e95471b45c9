/*
 * Works out the error and warning time thresholds that apply to one execution record, and pulls an
 * account id out of a resource name. Thresholds are read from the current settings. The first
 * configured entry whose AccountId equals the record's account supplies the defaults. Its first
 * process-specific entry matching the record's process name, atom name and folder path replaces
 * both values. A failure during the threshold lookup is logged and swallowed. A failure during id
 * extraction is logged and rethrown.
 */
using Gallerel.Libraries.Common.Generic;
using log4net;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Helpers
{
    public static class BoomiServiceHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger("Gallerel Monitoring Agent - (BoomiServiceHelper)");

        /// <summary>
        /// Get related Timespan for executionRecord
        /// Searches after match for AccountId, Process, AtomName and FolderFullPath
        /// </summary>
        public static void GetTimeSpansForExecutionRecords(ExecutionRecord exeRecord, out BoomiMonitoring? boomi, out TimeSpan errorTspan, out TimeSpan warningTspan, ISettingsService<SettingsModel> _settingsService)
        {
            // Every out parameter must be set before any code that can throw. A caller that gets
            // zero spans and a null entry knows no account matched or the lookup failed.
            errorTspan = TimeSpan.Zero;
            warningTspan = TimeSpan.Zero;
            boomi = null;

            try
            {
                boomi = _settingsService.CurrentValue.Boomies.FirstOrDefault(b => b.AccountId == exeRecord.Account);
                if (boomi != null)
                {
                    errorTspan = boomi.ErrorTimeSpan;
                    warningTspan = boomi.WarningTimeSpan;
                    if (boomi.BoomiProcessSpecifics != null && boomi.BoomiProcessSpecifics.Count > 0)
                    {
                        // The first entry that passes all three comparisons wins, and it overrides
                        // both spans together. An entry matching only the process name leaves the
                        // account-level spans in place.
                        BoomiProcessSpecific? specific = boomi.BoomiProcessSpecifics
                            .FirstOrDefault(p => Strings.Compare(p.Name, exeRecord.ProcessName, true)
                            && Strings.Compare(p.AtomName, exeRecord.AtomName, true)
                            && Strings.Compare(p.FolderFullPath, exeRecord.ExecutionFullFolderPath, true));
                        if (specific != null)
                        {
                            errorTspan = specific.ErrorTimeSpan;
                            warningTspan = specific.WarningTimeSpan;
                        }
                    }
                }
            }
            catch
            {
                // Spans assigned before the failure stay in the out parameters.
                _logger.Error("GetTimeSpansForExecutionRecords. Failed to get Timespan for execution records.");
            }
        }

        public static string GetAccountIdFromResourceName(string resourceName)
        {
            try
            {
                string accountId = "";
                if (!string.IsNullOrEmpty(resourceName))
                {
                    // The lazy group stops at the first closing bracket. "Flow [acc-1] on [atom]"
                    // yields "acc-1", "[]" yields an empty string, and null, empty or bracketless
                    // input also returns an empty string.
                    Regex regex = new Regex(@"\[(.*?)\]");
                    Match match = regex.Match(resourceName);
                    if (match.Success)
                    {
                        if (match.Groups.Count > 1)
                        {
                            accountId = match.Groups[1].Value;
                        }
                    }
                }

                return accountId;
            }
            catch
            {
                _logger.Error("GetAccountIdFromResourceName. Failed to get Account Id from resource name.");
                throw;
            }
        }
    }
}
