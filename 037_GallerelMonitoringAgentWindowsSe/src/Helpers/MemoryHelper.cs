/*
 * Turns collected memory readings into one available-memory resource with a status and alert text,
 * and formats memory figures for the settings view and for charts. ConvertToResources hands the
 * recent sample history to EvaluateFreeMemory, which keeps the samples inside the configured
 * duration, takes the lowest free value or free percentage and checks it against the error limit
 * before the warning limit. GetCurrentForSettings and ConvertFreeToLineIntDataSet are separate
 * formatting paths over the same readings.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using System.Collections.Generic;
using System;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Evaluation of windows performance monitors
    /// http://blogs.technet.com/b/askpfeplat/archive/2012/12/28/windows-memory-management-demystified.aspx
    /// </summary>
    public static class MemoryHelper
    {
        private const double Kilobyte = 1024;
        private const double Megabyte = 1048576;

        /// <summary>
        /// Always returns a one-element list; the status comes from the history evaluation unless
        /// the current reading reports an exception, which gives Failure directly.
        /// </summary>
        public static IList<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
        {
            var list = new List<Resource>();

            var freeMemoryCurrent = group.FreeMemory;
            var memoryUsageCurrent = windowsServer.MemoryUsage;

            var logText = string.Empty;

            var memoryAvailable = new Resource
            {
                CategoryId = WindowsServerCategories.Memory,
                ApplicationId = windowsServer.ApplicationId,
                Name = "Available memory",
                Description = logText
            };

            if (!windowsServer.MemoryUsage.HasException)
            {
                // A missing history becomes an empty list, which EvaluateFreeMemory reports as
                // Failure rather than Success.
                var memoryHistory = windowsServer.MemoryUsageLastHistory?.GetData() ?? new List<IStatistic>();
                string evaluationLogText;
                memoryAvailable.StatusCode = EvaluateFreeMemory(group.FreeMemory, memoryHistory, out evaluationLogText);
                memoryAvailable.LogText = evaluationLogText;
            }
            else
            {
                memoryAvailable.StatusCode = ResourceStatusCode.Failure;
                memoryAvailable.LogText = LogTextPolicy.BuildRetrievalFailure("memory usage");
            }

            // If there is a general error like retrieving data, then we should set the status code to failure and include the general error information
            PerformanceHelper.SetGeneralError(generalError, memoryAvailable);

            list.Add(memoryAvailable);

            return list;
        }

        /// <summary>
        /// Returns Success with empty log text unless a check fails, and an unknown EvaluationType
        /// also leaves Success. Every history item must be a MemoryUsageStatistic, because both
        /// evaluation branches cast to it.
        /// </summary>
        internal static ResourceStatusCode EvaluateFreeMemory(FreeQuotaLimit settings, List<IStatistic> memoryHistory, out string logText)
        {
            logText = string.Empty;

            var result = ResourceStatusCode.Success;

            if (settings == null)
            {
                logText = "The settings for the Monitoring Agent is not correct. Verify that the configuration for FreeMemory is set using Remote configuration";
                return ResourceStatusCode.Failure;
            }

            if (memoryHistory == null || memoryHistory.Count == 0)
            {
                logText = "Memory history is not available";
                return ResourceStatusCode.Failure;
            }

            // Duration is in seconds, and only samples strictly newer than UTC now minus Duration
            // count, so with Duration 300 a sample logged exactly five minutes ago is dropped.
            var lookupDateTime = DateTime.UtcNow.AddSeconds(-settings.Duration);
            var filtered = new List<IStatistic>();

            for (var i = 0; i < memoryHistory.Count; i++)
            {
                if (memoryHistory[i].LogDateTime > lookupDateTime)
                {
                    filtered.Add(memoryHistory[i]);
                }
            }

            // When every sample is older than the window, the last history entry is still
            // evaluated alone, so a stale history does not leave nothing to check.
            if (filtered.Count == 0 && memoryHistory.Count > 0)
            {
                var current = memoryHistory.LastOrDefault();
                if (current != null)
                {
                    filtered.Add(current);
                }
            }

            // The history is non-empty at this point, so this is reached only when the last
            // history entry is null.
            if (filtered.Count == 0)
            {
                logText = "No memory samples available for evaluation";
                return ResourceStatusCode.Failure;
            }

            switch (settings.EvaluationType)
            {
                case FreeEvaluationType.Fixed:
                    {
                        // max holds the lowest FreeMemory in the window, so one sample at or above
                        // a limit keeps that status from being raised; a status is raised only if
                        // every sample stayed below.
                        var max = filtered.Min(i => ((MemoryUsageStatistic)i).FreeMemory);

                        // Limits are multiplied by 1024 before comparing: ErrorLimit 512 gives
                        // 524288, so a lowest FreeMemory of 400000 yields Error. Error is checked
                        // first so the stricter status wins.
                        if (max < settings.ErrorLimit * Kilobyte)
                        {
                            logText = $"Error: Available memory has been below {settings.ErrorLimit} MB for more than {settings.Duration} seconds";
                            result = ResourceStatusCode.Error;
                        }
                        else if (max < settings.WarningLimit * Kilobyte)
                        {
                            logText = $"Warning: Available memory has been below {settings.WarningLimit} MB for more than {settings.Duration} seconds";
                            result = ResourceStatusCode.Warning;
                        }
                    }
                    break;
                case FreeEvaluationType.Percent:
                    {
                        // For percent evaluation, find the lowest percentage of available memory during the duration
                        var maxPercent = double.MaxValue;

                        foreach (MemoryUsageStatistic sample in filtered)
                        {
                            // A sample with no total counts as 0 percent. Example: FreeMemory 2048
                            // of TotalMemory 8192 gives 25; with ErrorQuota 10 and WarningQuota
                            // 30, a lowest sample of 25 yields Warning.
                            var percent = sample.TotalMemory > 0
                                ? sample.FreeMemory / sample.TotalMemory * 100
                                : 0;

                            if (percent < maxPercent)
                            {
                                maxPercent = percent;
                            }
                        }

                        if (maxPercent < settings.ErrorQuota)
                        {
                            logText = $"Error: Available memory has been below {settings.ErrorQuota}% for more than {settings.Duration} seconds";
                            result = ResourceStatusCode.Error;
                        }
                        else if (maxPercent < settings.WarningQuota)
                        {
                            logText = $"Warning: Available memory has been below {settings.WarningQuota}% for more than {settings.Duration} seconds";
                            result = ResourceStatusCode.Warning;
                        }
                    }
                    break;
            }

            return result;
        }

        internal static object GetCurrentForSettings(MemoryUsage memoryUsage)
        {
            // Figures are multiplied by 1024 before byte formatting, so they are read as
            // kilobytes. A null reading, an exception or a zero total gives N/A for all three
            // fields, and the percentage is computed only when a total exists.
            if (memoryUsage != null && !memoryUsage.HasException && memoryUsage.TotalMemory > 0)
            {
                return new
                {
                    Total = Doubles.ConvertByteSizeToString(memoryUsage.TotalMemory * Kilobyte, 1),
                    Free = Doubles.ConvertByteSizeToString(memoryUsage.FreeMemory * Kilobyte, 1),
                    FreePercent = $"{Math.Round(PerformanceHelper.GetFreeMemoryProcent(memoryUsage), 1)} %"
                };
            }
            else
            {
                return new
                {
                    Total = "N/A",
                    Free = "N/A",
                    FreePercent = "N/A"
                };
            }
        }

        /// <summary>
        /// Passes name as the label suffix only when useName is true; otherwise it passes null,
        /// which gives the plain label.
        /// </summary>
        internal static LineDoubleDataSet ConvertFreeToLineIntDataSet(ref ExtendedServiceSettings _settings, List<IStatistic> history, string name, bool useName)
        {
            return ConvertFreeToLineIntDataSet(ref _settings, history, useName ? name : null);
        }

        internal static LineDoubleDataSet ConvertFreeToLineIntDataSet(ref ExtendedServiceSettings _settings, List<IStatistic> history, string name)
        {
            var line = new LineDoubleDataSet();

            if (string.IsNullOrWhiteSpace(name))
            {
                ((GraphDataSetLine)line).label = "Free Memory";
            }
            else
            {
                ((GraphDataSetLine)line).label = "Free Memory on " + name;
            }
            // Each FreeMemory is divided by 1048576 and rounded to two decimals, so 3221225472
            // becomes 3072. NaN or negative values become NaN points. History items must be
            // MemoryUsageStatistic or the cast throws.
            line.data = history.Cast<MemoryUsageStatistic>().Select(item => !double.IsNaN(item.FreeMemory) && item.FreeMemory >= 0 ? Math.Round(item.FreeMemory / Megabyte, 2) : double.NaN).ToList();

            return line;
        }
    }
}
