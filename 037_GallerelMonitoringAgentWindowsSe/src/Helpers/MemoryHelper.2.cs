/*
 * Turns a Windows server's sampled memory history into one "Available memory" status resource and
 * into chart data. ConvertToResources builds the resource. Unless the memory reading carries an
 * exception, it hands the verdict to EvaluateFreeMemory. That method keeps only samples inside the
 * configured duration window and compares their worst free value against fixed or percentage
 * limits. GetCurrentForSettings formats the current reading for display, and
 * ConvertFreeToLineIntDataSet maps the history to a labelled series of scaled values.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

public static class MemoryHelper
{
    /// <summary>
    /// Turns the megabyte limits from settings into the kilobyte scale of FreeMemory samples, and
    /// scales readings before byte-size formatting.
    /// </summary>
    private const double Kilobyte = 1024;
    /// <summary>
    /// Divisor for chart values: each FreeMemory sample is divided by 1,048,576.
    /// </summary>
    private const double Megabyte = 1024 * 1024;

    /// <summary>Converts the memory usage.</summary>
    /// <param name="group">The group.</param>
    /// <param name="windowsServer">The windows server.</param>
    /// <param name="generalError">if set to <c>true</c> [general error].</param>
    public static IList<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
    {
        // The returned list holds exactly one resource, the available-memory status.
        var returnValue = new List<Resource>();

        var freeMemorySettings = group.FreeMemory;

        var memoryUsage = windowsServer.MemoryUsage;

        #region Status

        var resource = new Resource
        {
            CategoryId = WindowsServerCategories.Memory,
            ApplicationId = windowsServer.ApplicationId,
            Name = "Available memory",
            Description = string.Empty,
        };

        // An exception on the reading skips evaluation: the status becomes ErrorMalfunction and
        // the exception message goes into LogText.
        if (!windowsServer.MemoryUsage.HasException)
        {
            // A missing history becomes an empty list, which EvaluateFreeMemory reports as Unknown
            // instead of failing on null.
            var memoryHistory = windowsServer.MemoryUsageLastHistory?.GetData() ?? [];

            resource.StatusCode = EvaluateFreeMemory(freeMemorySettings, memoryHistory, out var statusText);

            resource.LogText = statusText;
        }
        else
        {
            resource.StatusCode = ResourceStatusCode.ErrorMalfunction;
            resource.LogText = $@"Cannot retrieve memory usage. Exception {windowsServer.MemoryUsage.Exception.Message}";
        }

        // Called after StatusCode and LogText are set, so it receives the resource with its
        // evaluated values.
        PerformanceHelper.SetGeneralError(generalError, resource);

        returnValue.Add(resource);

        #endregion

        return returnValue;
    }

    /// <summary>
    /// Evaluates the free memory against the settings and returns a status.
    /// </summary>
    internal static ResourceStatusCode EvaluateFreeMemory(FreeQuotaLimit settings, List<IStatistic> memoryHistory, out string logText)
    {
        logText = string.Empty;

        var resourceStatus = ResourceStatusCode.OK;

        // Missing settings or an empty history return Unknown with an explanatory text before any
        // sample is read.
        if (settings == null)
        {
            logText = $@"The settings for the Monitoring Agent is not correct. Verify that the configuration for FreeMemory is set using Remote configuration";
            return ResourceStatusCode.Unknown;
        }

        if (memoryHistory == null || memoryHistory.Count == 0)
        {
            logText = $@"Memory history is not available";
            return ResourceStatusCode.Unknown;
        }

        // Filter history to only include samples within the configured duration window
        var durationCutoff = DateTime.UtcNow.AddSeconds(-settings.Duration);
        var filteredHistory = new List<IStatistic>();

        // Keeps samples strictly newer than now minus Duration seconds. With Duration 300, a
        // sample logged six minutes ago is dropped.
        for (var i = 0; i < memoryHistory.Count; i++)
        {
            if (memoryHistory[i].LogDateTime > durationCutoff)
            {
                filteredHistory.Add(memoryHistory[i]);
            }
        }

        // If no samples within the duration window, use the most recent sample
        if (filteredHistory.Count == 0 && memoryHistory.Count > 0)
        {
            // When every sample is older than the window, only the list's last element is
            // evaluated, so a stale reading still produces a status.
            var lastSample = memoryHistory.LastOrDefault();
            if (lastSample != null)
            {
                filteredHistory.Add(lastSample);
            }
        }

        // Reached only if that fallback element was null.
        if (filteredHistory.Count == 0)
        {
            logText = $@"No memory samples available for evaluation";
            return ResourceStatusCode.Unknown;
        }

        // Fixed evaluation: compare absolute free memory (KB) against limits (MB in settings)
        if (settings.EvaluationType == FreeEvaluationType.Fixed)
        {
            // Find worst case
            var minFreeMemoryKB = filteredHistory.Min(h => ((MemoryUsageStatistic)h).FreeMemory);
            // Limits are in megabytes and samples in kilobytes, so ErrorLimit 500 becomes 512,000.
            // A worst sample of 400,000 then yields ErrorPerformance. A single low sample is
            // enough, because the minimum is compared. Items that are not MemoryUsageStatistic
            // make the cast throw InvalidCastException.
            var lowErrorLimitKB = settings.ErrorLimit * Kilobyte;
            var lowWarningLimitKB = settings.WarningLimit * Kilobyte;

            // Error is tested first, so a value below both limits reports only the error.
            if (minFreeMemoryKB < lowErrorLimitKB)
            {
                logText = $@"Error: Available memory has been below {settings.ErrorLimit} MB for more than {settings.Duration} seconds";
                resourceStatus = ResourceStatusCode.ErrorPerformance;
            }
            else if (minFreeMemoryKB < lowWarningLimitKB)
            {
                logText = $@"Warning: Available memory has been below {settings.WarningLimit} MB for more than {settings.Duration} seconds";
                resourceStatus = ResourceStatusCode.Warning;
            }
        }
        else if (settings.EvaluationType == FreeEvaluationType.Percent)
        {
            // Percentage evaluation: calculate percentage from raw totals consistently
            var minFreePercentFromSamples = double.MaxValue;

            foreach (var stat in filteredHistory)
            {
                var memStat = (MemoryUsageStatistic)stat;
                // For example, 2,000,000 free of 8,000,000 total gives 25%. A total of zero or
                // less counts as 0% free, the worst possible value.
                var freePercent = memStat.TotalMemory > 0
                    ? (memStat.FreeMemory / memStat.TotalMemory) * 100.0
                    : 0.0;

                if (freePercent < minFreePercentFromSamples)
                {
                    minFreePercentFromSamples = freePercent;
                }
            }

            if (minFreePercentFromSamples < settings.ErrorQuota)
            {
                logText = $@"Error: Available memory has been below {settings.ErrorQuota}% for more than {settings.Duration} seconds";
                resourceStatus = ResourceStatusCode.ErrorPerformance;
            }
            else if (minFreePercentFromSamples < settings.WarningQuota)
            {
                logText = $@"Warning: Available memory has been below {settings.WarningQuota}% for more than {settings.Duration} seconds";
                resourceStatus = ResourceStatusCode.Warning;
            }
        }

        // Values above both limits, or an EvaluationType other than Fixed or Percent, return OK
        // with an empty log text.
        return resourceStatus;
    }

    internal static object GetCurrentForSettings(MemoryUsage memoryUsage)
    {
        if (memoryUsage != null)
        {
            // Builds display strings: both sizes are scaled by 1024 and formatted to one decimal,
            // and the free percentage is rounded to one decimal with a percent sign.
            return new
            {
                TotalMemory = Libraries.Common.Generic.Doubles.ConvertByteSizeToString(memoryUsage.TotalMemory * Kilobyte, 1),
                FreeMemory = Libraries.Common.Generic.Doubles.ConvertByteSizeToString(memoryUsage.FreeMemory * Kilobyte, 1),
                FreePercentage = $@"{Math.Round(PerformanceHelper.GetFreeMemoryProcent(memoryUsage), 1)} %"
            };
        }
        return null;
    }

    internal static LineDoubleDataSet ConvertFreeToLineIntDataSet(ref Models.ExtendedServiceSettings _settings, List<IStatistic> history, string name, bool useName)
    {
        // Passes the name on only when useName is true, otherwise the plain "Free Memory" label is
        // used.
        return ConvertFreeToLineIntDataSet(ref _settings, history, useName ? name : null);
    }

    internal static LineDoubleDataSet ConvertFreeToLineIntDataSet(ref Models.ExtendedServiceSettings _settings, List<IStatistic> history, string name)
    {
        var memoryFreeDataSet = new LineDoubleDataSet();

        if (string.IsNullOrWhiteSpace(name))
        {
            memoryFreeDataSet.label = "Free Memory";
        }
        else
        { 
            memoryFreeDataSet.label = $@"Free Memory on {name}";
        }

        // NaN or negative samples stay NaN, so the series shows a gap. Other samples are divided
        // by Megabyte and rounded to two decimals, so 2,097,152 becomes 2. The Cast throws if
        // history holds any other IStatistic type.
        memoryFreeDataSet.data = [.. history.Cast<MemoryUsageStatistic>().Select(item => double.IsNaN(item.FreeMemory) || item.FreeMemory < 0 ? double.NaN : Math.Round(item.FreeMemory / Megabyte,2))];

        return memoryFreeDataSet;
    }
}
