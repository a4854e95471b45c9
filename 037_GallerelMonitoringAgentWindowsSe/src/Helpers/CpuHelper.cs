/*
 * Turns the CPU readings collected for one Windows server into status resources: one overall
 * resource and one per core entry, each with a status code and log text. Both converters fetch the
 * relevant usage history and pass it, with the group's limit settings, to EvaluateCpuUsage. That
 * method keeps the samples inside the configured duration and rates their lowest usage against the
 * error and warning limits. Exception checks can then override the rated status, and
 * PerformanceHelper.SetGeneralError is called on each resource afterwards. ConvertToLineIntDataSet
 * separately turns a history into a rounded chart series.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Class CpuHelper.
    /// </summary>
    public static class CpuHelper
    {
        /// <summary>
        /// Converts the overall to list of resources.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="windowsServer">The windows server entry.</param>
        /// <param name="generalError">If true a general error occured.</param>
        /// <returns>Returns a <see cref="List{Resource}"/>.</returns>
        public static List<Resource> ConvertOverallToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
        {
            // The list returned always holds exactly one resource.
            var items = new List<Resource>();

            Resource resource = new()
            {
                CategoryId = WindowsServerCategories.Cpu,
                ApplicationId = windowsServer.ApplicationId,
                Name = "CPU Overall",
                Description = windowsServer.ProcessorsInformation
            };

            List<IStatistic> history = windowsServer.CpuUsageOverallLastHistory.GetData();
            resource.StatusCode = EvaluateCpuUsage(history, group.CpuUsageLimitOverall, out string logText);
            resource.LogText = logText;

            // Only when the core list has exactly one entry and that entry carries an exception is
            // the history-based result replaced by Unavailable; with no entries or several
            // entries, the evaluated status stands.
            if (windowsServer.CpuUsageCores != null && windowsServer.CpuUsageCores.Count == 1 && windowsServer.CpuUsageCores[0].HasException)
            {
                resource.StatusCode = ResourceStatusCode.Unavailable;
                resource.LogText = "Cannot retrieve overall CPU usage." + $" Error: {windowsServer.CpuUsageCores[0].Exception.Message}";
            }

            // Called after status and log text are final, so anything it writes is not overwritten
            // by the steps above.
            PerformanceHelper.SetGeneralError(generalError, resource);

            items.Add(resource);

            return items;
        }

        /// <summary>
        /// Converts the cores to resources.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="windowsServer">The windows server entry.</param>
        /// <param name="generalError">If true a general error occured.</param>
        /// <returns>Returns a <see cref="IEnumerable{Resource}"/>.</returns>
        internal static IEnumerable<Resource> ConvertCoresToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
        {
            var items = new List<Resource>();

            // One resource per core entry, in list order; a faulted core still yields a resource.
            foreach (var cpuUsage in windowsServer.CpuUsageCores)
            {
                Resource resource = new Resource()
                {
                    CategoryId = WindowsServerCategories.CpuCore,
                    ApplicationId = windowsServer.ApplicationId,
                    Name = "CPU " + cpuUsage.Name,
                    Description = windowsServer.ProcessorsInformation,
                };

                // With no matching history this stays empty, and EvaluateCpuUsage then returns Ok
                // with empty log text unless the settings are null.
                List<IStatistic> cpuHistory = [];

                if (windowsServer.CpuUsageCoresHistory.ContainsKey(resource.Name))
                {
                    cpuHistory = windowsServer.CpuUsageCoresHistory[resource.Name].GetData();
                }

                if (!cpuUsage.HasException)
                {
                    resource.StatusCode = EvaluateCpuUsage(cpuHistory, group.CpuUsageLimitCores, out var logText);
                    resource.LogText = logText;
                }
                else
                {
                    // A faulted core skips evaluation entirely, so its history is ignored.
                    resource.StatusCode = ResourceStatusCode.Unavailable;
                    resource.LogText = "Cannot retrieve CPU core usage." + $" Error: {cpuUsage.Exception.Message}";
                }

                PerformanceHelper.SetGeneralError(generalError, resource);

                items.Add(resource);
            }

            return items;
        }

        /// <summary>
        /// Evaluates the CPU usage.
        /// </summary>
        /// <param name="cpuHistory">The CPU history.</param>
        /// <param name="settings">The CPU limit settings.</param>
        /// <param name="logText">The log text.</param>
        /// <returns>Retruns a new <see cref="ResourceStatusCode"/></returns>
        internal static ResourceStatusCode EvaluateCpuUsage(List<IStatistic> cpuHistory, CpuUsageLimit settings, out string logText)
        {
            // The window starts Duration seconds before now, so a Duration of 60 keeps only
            // samples from the last minute. Null settings give zero, so only samples stamped
            // strictly after now would pass.
            DateTime limitToCheck = DateTime.UtcNow.AddSeconds(-(settings?.Duration ?? 0));

            List<IStatistic> historyInRange = [];

            for (int i = 0; i < cpuHistory.Count; i++)
            {
                if (cpuHistory[i].LogDateTime > limitToCheck)
                {
                    historyInRange.Add(cpuHistory[i]);
                }
            }

            // if no historic data, use last known sample
            if (historyInRange.Count == 0)
            {
                // A stale history still gets rated on its newest entry instead of silently
                // counting as Ok.
                if (cpuHistory.Count > 0 && cpuHistory.LastOrDefault() != null)
                {
                    historyInRange.Add(cpuHistory.LastOrDefault());
                }
            }

            logText = string.Empty;
            var status = ResourceStatusCode.Ok;

            if (settings != null)
            {
                // Disabled limits or no samples at all leave the result at Ok with empty log text.
                if (settings.Enabled && historyInRange.Count > 0)
                {
                    // The minimum is used, so a limit trips only if every sample in the window
                    // exceeds it. For example, samples of 95, 97 and 70 with limits of error 90
                    // and warning 60 give a minimum of 70, which yields Warning. Every statistic
                    // must be a CpuUsageStatistic, or the cast throws InvalidCastException.
                    double minUsage = historyInRange.Min(h => ((CpuUsageStatistic)h).Usage);

                    // Comparisons are strict, and the error limit is checked first so it wins over
                    // the warning limit.
                    if (minUsage > settings.ErrorLimit)
                    {
                        logText = $"Error the CPU usage has been above the threshold of {settings.ErrorLimit} % for more than {settings.Duration} seconds";
                        status = ResourceStatusCode.Error;
                    }
                    else if (minUsage > settings.WarningLimit)
                    {
                        logText = $"Warning the CPU usage has been above the threshold of {settings.WarningLimit} % for more than {settings.Duration} seconds";
                        status = ResourceStatusCode.Warning;
                    }
                }
            }
            else
            {
                // Missing settings mark the resource Unavailable whatever the samples show.
                logText = $"The configuration is incorrect; please verify the CpuUsageLimitOverall and CpuUsageLimitCores settings";
                status = ResourceStatusCode.Unavailable;
            }

            return status;
        }

        internal static Libraries.Models.Generic.Metrics.DataSet.LineDoubleDataSet ConvertToLineIntDataSet(List<IStatistic> history, string name)
        {
            Libraries.Models.Generic.Metrics.DataSet.LineDoubleDataSet dataSet = new();
            dataSet.label = name;
            dataSet.data = [];
            // Each sample maps to one data point in history order. Usage is rounded to two
            // decimals (12.3456 becomes 12.35), and NaN or negative usage becomes NaN. A
            // non-CpuUsageStatistic item makes the cast throw.
            dataSet.data.AddRange(history.Cast<Models.Data.CpuUsageStatistic>().Select(item => !double.IsNaN(item.Usage) && item.Usage >= 0 ? Math.Round(item.Usage, 2) : double.NaN));

            return dataSet;
        }
    }
}
