/*
 * Serves the disk resource pages of the monitoring agent's API. Disk_Details looks up the group
 * and server from the application name and finds live usage and stored history by the key
 * ExtractDiskKey returns. It then combines history rows, aggregate metrics, a status evaluation, a
 * size snapshot and the threshold settings into one anonymous object, returned as a single details
 * item. SaveDiskThresholds and Disk_RemoveSpecific both go through ModifyDiskSpecific, which
 * checks the category, loads settings, finds the group, runs a callback and saves only when the
 * callback returns true. Status and snapshot fall back to the newest history sample when live
 * usage is missing or unusable.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IActionsWindowsServer, IActionsWindowsServices, IActionsWindowsScheduledTasks,
                                      IActionsEventLog, IActionsNetwork, IActionsPowerShell, IMonitorAgentService_Metrics_DynamicValues,
                                      IBaseContract, IMonitorAgentService, IMetrics, IDynamicValues, IActionsCpu, IActionsMemory,
                                      IActionsDisk, IActionsPing, IActionsCertificate, IActionsIis, IActionsDiagnostics
    {
        /// <summary>
        /// Builds the details payload for one disk. Live usage and history may each be absent;
        /// every builder below accepts empty or null input, so a disk with no data still yields a
        /// response rather than an error.
        /// </summary>
        private ApiCollection Disk_Details(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // The three arguments are rewritten in place by reference before any lookup, so
                // every later use, including the error messages and the returned ResourceName,
                // sees the processed values.
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                (GroupConfiguration group, WindowsServerEntry server) = GetGroupAndServerFromApplicationName(applicationName);
                // Both parts must resolve; an unknown application is reported as an error response
                // instead of being thrown.
                if (group is null || server is null)
                {
                    return CreateSafeErrorResponse($"The Application: '{applicationName}' does not match any known Windows Server in the current configuration.", null, resourceName);
                }

                // This one key drives every lookup below: live usage, history, settings and volume
                // details.
                var diskKey = ExtractDiskKey(resourceName);

                // When DisksUsage is null or has no matching entry, diskUsage stays null and the
                // status and snapshot steps fall back to history.
                var diskUsage = server.DisksUsage?.FirstOrDefault(d => DiskKeyEquals(d.Name, diskKey));

                var history = new List<IStatistic>();
                if (server.DisksUsageLastHistory != null)
                {
                    // An exact dictionary hit is tried first; a stored null value is treated like
                    // a miss so the scan below still runs.
                    if (!server.DisksUsageLastHistory.TryGetValue(diskKey, out var persistentHistory) || persistentHistory is null)
                    {
                        // The scan matches keys with DiskKeyEquals rather than dictionary
                        // equality. When nothing matches, FirstOrDefault returns a default
                        // KeyValuePair whose Value is null, so persistentHistory ends up null
                        // instead of throwing.
                        persistentHistory = server.DisksUsageLastHistory
                            .FirstOrDefault(kvp => DiskKeyEquals(kvp.Key, diskKey))
                            .Value;
                    }

                    if (persistentHistory is not null)
                    {
                        // A null result from GetData is replaced with an empty list, so the
                        // builders always receive a list once history exists.
                        history = persistentHistory.GetData() ?? new List<IStatistic>();
                    }
                }

                var historyJs = BuildDiskHistory(history);
                var metricsData = BuildDiskMetrics(history);
                // Status must be evaluated before its display tuple and the summary, which is
                // built from this result repackaged as a tuple together with the snapshot.
                var (status, reason, latestSample) = EvaluateDiskStatus(group, diskUsage, history, diskKey);
                var statusDisplay = GetDiskStatusDisplay(status);
                var snapshot = CreateDiskSnapshot(diskUsage, history, diskKey);
                var diskSummary = BuildDiskSummary(diskUsage, (status, reason, latestSample), statusDisplay, snapshot);

                var settingsPayload = BuildDiskSettings(group, diskKey);
                var volumeDetails = BuildDiskVolumeDetails(server, diskKey);
                var hardware = BuildDiskHardware(server);

                // The Has/Available flags mirror the null or empty checks on each part.
                // GroupAggregatesServers is true only when Servers is non-null and holds more than
                // one entry. ServerName uses Name when HostName is null.
                var diskObject = new
                {
                    ResourceName = resourceName,
                    ResourceCategory = "Disk",
                    ServerName = server.HostName ?? server.Name,
                    ServerDescription = server.Description,
                    ApplicationName = applicationName,
                    Address = server.Address,
                    GroupName = group.Name,
                    GroupDescription = group.Description,
                    GroupAggregatesServers = group.Servers is { Count: > 1 },
                    Summary = diskSummary,
                    HasHistory = historyJs.Count > 0,
                    SampleHistory = historyJs,
                    HistoryCount = historyJs.Count,
                    HasMetricsData = metricsData is not null,
                    MetricsData = metricsData,
                    SettingsAvailable = settingsPayload is not null,
                    Settings = settingsPayload,
                    VolumeDetailsAvailable = volumeDetails is not null,
                    VolumeDetails = volumeDetails,
                    ComputerInformationAvailable = hardware.Count > 0,
                    Hardware = hardware
                };

                // The details response carries exactly one item whose Data is the disk object.
                IList<Item> disk = new List<Item>
                {
                    new()
                    {
                        Data = diskObject
                    }
                };

                return CreateDetailsResponse(disk, nameof(Disk_Details));
            }
            catch (Exception ex)
            {
                // Any exception from the lookups or builders ends here. resourceName is the
                // processed value if StandardUrlEncoded completed before the failure.
                return CreateSafeErrorResponse($"Cannot retrieve disk details for resource '{resourceName}'.", ex, resourceName);
            }
        }

        /// <summary>
        /// Deserializes the JSON body into DiskThresholds and stores it for the disk. The callback
        /// always returns true, so settings are saved whenever the category and group are valid. A
        /// deserialization failure is caught by ModifyDiskSpecific and becomes an error response.
        /// </summary>
        public ApiCollection SaveDiskThresholds(string resourceName, string categoryName, string applicationName, string data)
        {
            return ModifyDiskSpecific(
                resourceName,
                categoryName,
                applicationName,
                group =>
                {
                    var diskKey = ExtractDiskKey(resourceName);
                    var thresholds = JsonConvert.DeserializeObject<DiskThresholds>(data);
                    SaveDiskThresholdSettings(group, diskKey, thresholds);
                    return true;
                },
                "Successfully saved the disk Monitoring configuration.");
        }

        /// <summary>
        /// Deletes the disk's override so the group defaults apply again. When no override exists,
        /// the callback returns false and nothing is saved.
        /// </summary>
        public ApiCollection Disk_RemoveSpecific(string resourceName, string categoryName, string applicationName)
        {
            return ModifyDiskSpecific(
                resourceName,
                categoryName,
                applicationName,
                group =>
                {
                    var diskKey = ExtractDiskKey(resourceName);
                    var diskItem = FindSpecificDiskLimit(group, diskKey);
                    // The property pattern matches only a non-null SpecificFreeLimit, and the list
                    // must exist before Remove is called on it.
                    if (diskItem is SpecificFreeLimit { } limit && group.FreeDiskSpecifics is not null)
                    {
                        group.FreeDiskSpecifics.Remove(limit);
                        return true;
                    }
                    return false;
                },
                "Successfully removed the specific disk configuration. The disk will now use global settings.");
        }

        /// <summary>
        /// Shared load, modify and save path for disk settings. The callback receives the group
        /// from a freshly loaded settings object, so its changes land in the same object that is
        /// saved afterwards. Its return value decides between saving with successMessage and
        /// reporting that no specific configuration was found.
        /// </summary>
        private ApiCollection ModifyDiskSpecific(string resourceName, string categoryName, string applicationName,
                                                 Func<GroupConfiguration, bool> modifyAction, string successMessage)
        {
            var result = new Gallerel.Libraries.Service.Models.ExecutedActionMessage();

            try
            {
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // An unsupported category is answered with a failed execute result, not an error
                // response, and happens before settings are loaded.
                if (!IsDiskCategory(categoryName))
                {
                    result.Message = $"Not implemented. Cannot find operation for category: '{categoryName}'.";
                    result.StatusOk = false;
                    return CreateExecuteResponse(result);
                }

                // Settings are loaded anew on each call, so changes from earlier calls are read
                // from storage, not from memory.
                var settings = LoadSettings();
                var group = FindGroupByServerName(settings.Groups, applicationName);
                if (group is null)
                {
                    return CreateSafeErrorResponse($"The Application: '{applicationName}' does not match with any of the Applications in the current configuration.", null, resourceName);
                }

                // Save and refresh run only when the callback reports a change; a false result
                // leaves stored settings untouched.
                if (modifyAction(group))
                {
                    SaveSettingsAndRefresh(settings);
                    result.StatusOk = true;
                    result.Message = successMessage;
                }
                else
                {
                    result.StatusOk = false;
                    result.Message = $"No specific configuration found for '{resourceName}'.";
                }
            }
            catch (Exception ex)
            {
                // Catches failures from loading, from the callback (such as bad JSON) and from
                // saving alike.
                return CreateSafeErrorResponse($"There is a problem modifying the configuration for volume '{resourceName}'.", ex, resourceName);
            }

            return CreateExecuteResponse(result);
        }

        /// <summary>
        /// Produces display rows for the 20 newest disk samples, newest first. Because Take(20)
        /// runs before the size check, fewer than 20 rows can come back when some samples are
        /// skipped.
        /// </summary>
        private static List<object> BuildDiskHistory(IEnumerable<IStatistic> history)
        {
            var entries = new List<object>();
            if (history is null)
            {
                return entries;
            }

            var samples = history
                .OfType<DiskUsageStatistic>()
                .OrderByDescending(h => h.LogDateTime)
                .Take(20);

            foreach (var sample in samples)
            {
                var totalBytes = sample.TotalSize;
                var freeBytes = sample.FreeSpace;

                // Samples with a NaN or non-positive total are dropped entirely, since no
                // percentage can be formed from them.
                if (double.IsNaN(totalBytes) || totalBytes <= 0) continue;

                var normalizedTotal = NormalizeStatisticSize(totalBytes);
                // A NaN or negative free value counts as zero free space rather than dropping the
                // row.
                var normalizedFree = NormalizeStatisticSize(double.IsNaN(freeBytes) || freeBytes < 0 ? 0 : freeBytes);
                // Math.Max keeps used space at zero when free exceeds total. For example, a
                // normalized total of 500 and free of 600 give 0 used, not -100.
                var usedBytes = normalizedTotal > 0 ? Math.Max(normalizedTotal - normalizedFree, 0) : 0;
                var freePercent = CalculatePercent(normalizedFree, normalizedTotal);
                // Used percent is 100 minus free percent, rounded to two places; for example, free
                // 25.4 gives used 74.6. It stays null whenever CalculatePercent yields null.
                var usedPercent = freePercent is not null ? Math.Round(100 - freePercent.Value, 2) : (double?)null;

                entries.Add(new
                {
                    Timestamp = sample.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat, CultureInfo.InvariantCulture),
                    DiskTotalSize = FormatByteSize(normalizedTotal),
                    DiskFree = FormatByteSize(normalizedFree),
                    DiskUsed = FormatByteSize(usedBytes),
                    FreePercent = FormatPercent(freePercent),
                    UsedPercent = FormatPercent(usedPercent)
                });
            }

            return entries;
        }

        /// <summary>
        /// Checks run in a fixed order. A live exception comes first, then a missing group FreeDisk
        /// configuration, then missing sizing even after the history fallback. Each early exit
        /// returns Unavailable. latestSample is computed first so every branch returns it.
        /// </summary>
        private static (ResourceStatusCode Status, string Reason, string LatestSample) EvaluateDiskStatus(GroupConfiguration group,
                                                                                                           DiskUsage diskUsage,
                                                                                                           List<IStatistic> history,
                                                                                                           string diskKey)
        {
            string latestSample = string.Empty;
            var lastStat = history?.OfType<DiskUsageStatistic>()
                                  .OrderByDescending(h => h.LogDateTime)
                                  .FirstOrDefault();
            if (lastStat is not null)
            {
                latestSample = lastStat.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat, CultureInfo.InvariantCulture);
            }

            // A failed live read wins before any history fallback, so an exception always yields
            // Unavailable with the exception's message or a default text.
            if (diskUsage?.HasException == true)
            {
                var message = diskUsage.Exception?.Message ?? "Unable to retrieve disk usage data.";
                return (ResourceStatusCode.Unavailable, message, latestSample);
            }

            if (group?.FreeDisk is null)
            {
                return (ResourceStatusCode.Unavailable, "Disk monitoring is not configured for this group.", latestSample);
            }

            // Live usage that is null or reports a non-positive total is replaced by a DiskUsage
            // rebuilt from the newest history sample, when one exists.
            var sizingSource = diskUsage;
            if (sizingSource is null || sizingSource.TotalSize <= 0)
            {
                if (lastStat is not null)
                {
                    sizingSource = CreateDiskUsageFromStatistic(lastStat, diskKey);
                }
            }

            if (sizingSource is null || sizingSource.TotalSize <= 0)
            {
                return (ResourceStatusCode.Unavailable, "Disk samples are not yet available; try again in a moment.", latestSample);
            }

            // Threshold evaluation is delegated to DiskHelper against the group settings; an empty
            // reason is replaced so the summary always has text.
            var status = DiskHelper.EvaluateFreeDiskSpace(group, sizingSource, out var statusReason);
            if (string.IsNullOrWhiteSpace(statusReason))
            {
                statusReason = "Disk space is within configured thresholds.";
            }

            return (status, statusReason, latestSample);
        }

        /// <summary>
        /// Produces the size figures for the summary. Unlike EvaluateDiskStatus, a live exception
        /// triggers the history fallback here. Live usage with a zero total is kept as is, giving a
        /// snapshot with HasData false.
        /// </summary>
        private static DiskSnapshot CreateDiskSnapshot(DiskUsage diskUsage, List<IStatistic> history, string diskKey)
        {
            var source = diskUsage;
            if (source is null || source.HasException)
            {
                // fallback to history
                if (history is not null)
                {
                    var lastStat = history.OfType<DiskUsageStatistic>().OrderByDescending(h => h.LogDateTime).FirstOrDefault();
                    if (lastStat is not null)
                    {
                        source = CreateDiskUsageFromStatistic(lastStat, diskKey);
                    }
                }
            }

            if (source is null)
            {
                // With neither live usage nor history, the empty snapshot makes the summary show
                // N/A for every size.
                return DiskSnapshot.Empty();
            }

            // Negative sizes are clamped to zero. HasData is true only for a positive total, and
            // used space never goes below zero.
            var totalBytes = Math.Max(0, source.TotalSize);
            var freeBytes = Math.Max(0, source.TotalFreeSpace);
            var usedBytes = totalBytes > 0 ? Math.Max(totalBytes - freeBytes, 0) : 0;
            var freePercent = CalculatePercent(freeBytes, totalBytes);
            var usedPercent = freePercent is not null ? Math.Round(100 - freePercent.Value, 2) : (double?)null;

            return new DiskSnapshot
            {
                HasData = totalBytes > 0,
                TotalBytes = totalBytes,
                FreeBytes = freeBytes,
                UsedBytes = usedBytes,
                FreePercent = freePercent,
                UsedPercent = usedPercent
            };
        }

        /// <summary>
        /// Combines the snapshot, evaluation and display tuple. Size fields read N/A when the
        /// snapshot has no data. HasException and ExceptionMessage come from live usage even when
        /// the sizes came from history.
        /// </summary>
        private static object BuildDiskSummary(DiskUsage diskUsage,
                                               (ResourceStatusCode Status, string Reason, string LatestSample) evaluation,
                                               (string Icon, string IconColor, string DisplayText) statusDisplay,
                                               DiskSnapshot snapshot)
        {
            return new
            {
                HasMetrics = snapshot.HasData,
                TotalSize = snapshot.HasData ? FormatByteSize(snapshot.TotalBytes) : "N/A",
                Used = snapshot.HasData ? FormatByteSize(snapshot.UsedBytes) : "N/A",
                UsedPercent = snapshot.HasData ? FormatPercent(snapshot.UsedPercent) : "N/A",
                Free = snapshot.HasData ? FormatByteSize(snapshot.FreeBytes) : "N/A",
                FreePercent = snapshot.HasData ? FormatPercent(snapshot.FreePercent) : "N/A",
                HasStatusReason = !string.IsNullOrWhiteSpace(evaluation.Reason),
                StatusReason = evaluation.Reason,
                HasLatestSample = !string.IsNullOrWhiteSpace(evaluation.LatestSample),
                LatestSample = evaluation.LatestSample,
                HasException = diskUsage?.HasException ?? false,
                ExceptionMessage = diskUsage?.Exception?.Message,
                StatusIcon = statusDisplay.Icon,
                StatusIconColor = statusDisplay.IconColor,
                StatusDisplayText = statusDisplay.DisplayText
            };
        }

        /// <summary>
        /// Maps each known status to icon and text-colour CSS class strings plus a label. Any other
        /// value gets a question icon and its enum name as text.
        /// </summary>
        private static (string Icon, string IconColor, string DisplayText) GetDiskStatusDisplay(ResourceStatusCode status)
        {
            return status switch
            {
                ResourceStatusCode.OK => ("far fa-check-circle", "text-success", "OK"),
                ResourceStatusCode.Warning => ("far fa-exclamation-triangle", "text-warning", "Warning"),
                ResourceStatusCode.Error => ("far fa-times-circle", "text-danger", "Error"),
                ResourceStatusCode.Unavailable => ("far fa-ban", "text-muted", "Unavailable"),
                _ => ("far fa-question-circle", "text-muted", status.ToString())
            };
        }

        /// <summary>
        /// Aggregates free space over every usable sample and returns null when none has a positive
        /// total. Samples are ordered newest first, so first is the newest and last the oldest. The
        /// time span is therefore newest minus oldest and never negative.
        /// </summary>
        private static object BuildDiskMetrics(IEnumerable<IStatistic> history)
        {
            if (history is null)
            {
                return null;
            }

            var samples = history.OfType<DiskUsageStatistic>()
                                 .Where(s => !double.IsNaN(s.TotalSize) && s.TotalSize > 0)
                                 .OrderByDescending(s => s.LogDateTime)
                                 .ToList();

            if (samples.Count == 0)
            {
                return null;
            }

            // Normalization can turn a positive total into zero, so this list may be shorter than
            // samples. The loop below clamps its index to the last entry.
            var totalBytes = samples.Select(s => NormalizeStatisticSize(s.TotalSize)).Where(v => v > 0).ToList();
            if (totalBytes.Count == 0)
            {
                return null;
            }

            var freeBytes = samples.Select(s => NormalizeStatisticSize(double.IsNaN(s.FreeSpace) || s.FreeSpace < 0 ? 0 : s.FreeSpace)).ToList();

            var freePercentages = new List<double>();
            for (int index = 0; index < samples.Count; index++)
            {
                // Example of the clamp: with 3 samples and 2 normalized totals, index 2 reuses
                // totalBytes[1]. freeBytes always has one entry per sample, so its clamp never
                // changes the index.
                var resolvedTotal = totalBytes[Math.Min(index, totalBytes.Count - 1)];
                var percent = CalculatePercent(freeBytes[Math.Min(index, freeBytes.Count - 1)], resolvedTotal);
                if (percent.HasValue)
                {
                    freePercentages.Add(percent.Value);
                }
            }

            // freeBytes holds one entry per sample and samples is non-empty here, so Average, Min
            // and Max cannot throw. For free values 10, 20 and 30, these give 20, 10 and 30.
            var avgFreeBytes = freeBytes.Average();
            var minFreeBytes = freeBytes.Min();
            var maxFreeBytes = freeBytes.Max();

            // Percent aggregates stay null when no sample produced a percentage.
            var avgPercent = freePercentages.Count > 0 ? (double?)freePercentages.Average() : null;
            var minPercent = freePercentages.Count > 0 ? (double?)freePercentages.Min() : null;
            var maxPercent = freePercentages.Count > 0 ? (double?)freePercentages.Max() : null;

            var first = samples.First();
            var last = samples.Last();
            var timeSpan = first.LogDateTime - last.LogDateTime;

            // Convert.ToInt64 rounds the average to the nearest whole byte. HasSampleWindow needs
            // at least two samples spanning a positive time.
            return new
            {
                AverageFreeSize = FormatByteSize(Convert.ToInt64(avgFreeBytes)),
                MinimumFreeSize = FormatByteSize(minFreeBytes),
                MaximumFreeSize = FormatByteSize(maxFreeBytes),
                AverageFreePercent = FormatPercent(avgPercent),
                MinimumFreePercent = FormatPercent(minPercent),
                MaximumFreePercent = FormatPercent(maxPercent),
                SampleCount = samples.Count,
                HasSampleWindow = samples.Count > 1 && timeSpan > TimeSpan.Zero,
                SampleWindowDisplay = FormatSampleWindow(timeSpan, samples.Count),
                WindowStart = last.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat, CultureInfo.InvariantCulture),
                WindowEnd = first.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat, CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Describes the effective thresholds for the disk and returns null when the group has no
        /// FreeDisk default. A per-disk entry in FreeDiskSpecifics, matched with DiskKeyEquals,
        /// replaces the group default. An empty override description falls back to the group's.
        /// </summary>
        private static object BuildDiskSettings(GroupConfiguration group, string diskKey)
        {
            if (group?.FreeDisk is null)
            {
                return null;
            }

            var specific = group.FreeDiskSpecifics?.FirstOrDefault(f => DiskKeyEquals(f.Name, diskKey));
            var limit = specific ?? group.FreeDisk;
            var hasOverride = specific is not null;

            // Monitoring counts as enabled only when the flag is set and an evaluation type other
            // than None is chosen.
            var enabled = limit.Enabled && limit.EvaluationType != FreeEvaluationType.None;
            var description = !string.IsNullOrWhiteSpace(specific?.Description)
                ? specific!.Description
                : group.FreeDisk.Description;

            return new
            {
                Scope = hasOverride ? "Disk-specific override" : "Group default",
                ScopeBadgeClass = hasOverride ? "badge badge-primary" : "badge badge-secondary",
                Enabled = enabled,
                EnabledIcon = enabled ? "fal fa-toggle-on text-success" : "fal fa-toggle-off text-muted",
                EnabledText = enabled ? "Enabled" : "Disabled",
                EvaluationLabel = GetDiskEvaluationLabel(limit.EvaluationType),
                EvaluationIcon = GetDiskEvaluationIcon(limit.EvaluationType),
                WarningValue = FormatDiskThreshold(limit, true),
                ErrorValue = FormatDiskThreshold(limit, false),
                Duration = limit.Duration,
                DurationDisplay = limit.Duration > 0 ? $"{limit.Duration} seconds" : "Not configured",
                Description = description ?? string.Empty,
                HasDescription = !string.IsNullOrWhiteSpace(description)
            };
        }

        /// <summary>
        /// Percent limits show the integer quota with a percent sign, even when it is zero. Any
        /// other type except None shows the megabyte limit; for example, 2048 becomes "2048 MB" and
        /// non-positive values read "Not configured". Invariant culture keeps the digits free of
        /// local separators.
        /// </summary>
        private static string FormatDiskThreshold(FreeQuotaLimit limit, bool isWarning)
        {
            if (limit is null)
            {
                return "N/A";
            }

            if (limit.EvaluationType == FreeEvaluationType.None)
            {
                return "Not configured";
            }

            if (limit.EvaluationType == FreeEvaluationType.Percent)
            {
                int value = isWarning ? limit.WarningQuota : limit.ErrorQuota;
                return string.Format(CultureInfo.InvariantCulture, "{0} %", value);
            }

            var valueMb = isWarning ? limit.WarningLimit : limit.ErrorLimit;
            if (valueMb <= 0)
            {
                return "Not configured";
            }

            return string.Format(CultureInfo.InvariantCulture, "{0} MB", valueMb);
        }

        /// <summary>
        /// Only Fixed and Percent get their own labels; None and any other value read "Disabled".
        /// </summary>
        private static string GetDiskEvaluationLabel(FreeEvaluationType evaluationType)
        {
            return evaluationType switch
            {
                FreeEvaluationType.Fixed => "Fixed (MB)",
                FreeEvaluationType.Percent => "Percentage",
                _ => "Disabled"
            };
        }
    }
}
