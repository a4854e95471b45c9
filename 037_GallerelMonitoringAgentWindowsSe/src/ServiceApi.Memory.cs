/*
 * Serves the IIS log-file save action and the memory actions of the service API: editing and
 * saving free-memory thresholds for a server group, and building a memory details view. The save
 * actions load the settings once, find the group inside that same settings object, change it in
 * place and then call SaveSettingsAndRefresh, so the edits reach the stored configuration.
 * Memory_Details resolves the group and server, falls back to an empty history when none exists,
 * and passes the live usage and history through the Build and Evaluate helpers. Their results are
 * combined into a single anonymous item for the "Memory_Details" template. Memory amounts from
 * usage and statistics are multiplied by 1024 before byte formatting, while module capacities are
 * formatted as given.
 */
using Flurl;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceProcess;
using System.Text.Json;

namespace Gallerel.MonitoringAgent.WindowsServer;

public partial class ServiceApi : MonitoringAgentServiceApiBase, IActionsWindowsServer, IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog, IActionsNetwork, IActionsPowerShell, IMonitorAgentService_Metrics_DynamicValues, IActionsCpu, IActionsMemory, IActionsDisk, IActionsPing, IActionsCertificate, IActionsIis, IActionsDiagnostics
{
    #region IIS

    /// <summary>
    /// Save IIS queue log file settings for the Windows Server.
    /// </summary>
    public ApiCollection IIS_Save(string resourceName, string categoryName, string applicationName, string data)
    {
        // Any failure, including malformed JSON in data, is caught below and returned as an error
        // response naming the resource.
        try
        {
            // The arguments are passed by ref, so the decoded values replace the originals and are
            // used for the lookup and for every message below.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // Get current settings
            var settings = LoadSettings();

            // Get GroupConfiguration
            var groupConfig = GetGroupAndServerFromApplicationNameFromModel(applicationName, settings).GroupSetting;

            // The group comes from the settings object loaded above rather than from a fresh
            // lookup, which is why changing it and saving that same object persists the change.
            if (groupConfig == null)
            {
                return CreateSafeErrorResponse($"Can not find a Windows Server Group Monitoring configuration entry matching the Application name: '{applicationName}'", null, resourceName);
            }

            // Parse IIS queue log file settings
            var iisSettings = JsonConvert.DeserializeObject<IISLogFilesOption>(data);

            // When the JSON literal null is posted, nothing is saved, yet the success response
            // below is still returned.
            if (iisSettings != null)
            {
                // The whole LogFiles object is replaced, so any field missing from the posted JSON
                // takes the value a new IISLogFilesOption holds rather than the previous setting.
                groupConfig.IISOptions.LogFiles = iisSettings;

                // Save, and refresh settings
                this.SaveSettingsAndRefresh(settings);
            }

            // The success message travels in an Error object whose Title is "Success", the same
            // shape the error responses use.
            var collectionItemMessage = new Item
            {
                Data = new Error { Title = "Success", Message = "Successfully updated IIS log file monitoring thresholds" }
            };

            var collection = new Collection { Items = new List<Item>() };
            collection.Items.Add(collectionItemMessage);
            collection.Template = GetTemplate("Execute");

            return Response_Ok(collection);
        }
        catch (Exception exception)
        {
            return CreateSafeErrorResponse($"Cannot save IIS configuration for '{resourceName}'.", exception, resourceName);
        }
    }

    #endregion

    #region Memory

    /// <summary>
    /// Builds the model for the memory threshold edit form. It has no try block of its own, so an
    /// exception from the lookup or from the property reads goes to the caller. The lookup uses the
    /// current configuration rather than a freshly loaded settings object, because nothing here is
    /// saved.
    /// </summary>
    private ApiCollection Memory_EditThreshold(string resourceName, string categoryName, string applicationName)
    {
        // Like Memory_Details, an unknown application name returns an error response. Edit has
        // already decoded the route arguments.
        var (groupConfiguration, server) = GetGroupAndServerFromApplicationName(applicationName);

        if (groupConfiguration == null || server == null)
        {
            return CreateSafeErrorResponse($"The Application: '{applicationName}' does not match any known Windows Server in the current configuration.", null, resourceName);
        }

        // Each visibility flag is an empty string for the active evaluation type and "hide"
        // otherwise. For Percent, FixedVisibility is "hide" and PercentageVisibility is empty; for
        // any other type except Fixed, both are "hide". IsClustered reads Servers.Count without
        // the null check Memory_Details uses.
        return CreateThresholdEditResponse(new
        {
            ResourceName = resourceName,
            ApplicationName = applicationName,
            CategoryName = categoryName,
            ServerName = server.HostName ?? server.Name,
            ServerAddress = server.Address,
            ServerDescription = server.Description,
            GroupName = groupConfiguration.Name,
            GroupDescription = groupConfiguration.Description,
            IsClustered = groupConfiguration.Servers.Count > 1,
            Thresholds = new
            {
                CurrentMemory = MemoryHelper.GetCurrentForSettings(server.MemoryUsage),
                EvaluationTypes = this.GetEvaluationTypes(groupConfiguration.FreeMemory.EvaluationType),
                FixedVisibility = groupConfiguration.FreeMemory.EvaluationType == FreeEvaluationType.Fixed ? string.Empty : "hide",
                PercentageVisibility = groupConfiguration.FreeMemory.EvaluationType == FreeEvaluationType.Percent ? string.Empty : "hide",
                EvaluationType = (int)groupConfiguration.FreeMemory.EvaluationType,
                DurationEnabled = groupConfiguration.FreeMemory.Enabled ? "checked" : string.Empty,
                Duration = groupConfiguration.FreeMemory.Duration,
                WarningLimit = groupConfiguration.FreeMemory.WarningLimit,
                ErrorLimit = groupConfiguration.FreeMemory.ErrorLimit,
                WarningQuota = groupConfiguration.FreeMemory.WarningQuota,
                ErrorQuota = groupConfiguration.FreeMemory.ErrorQuota,
                Description = groupConfiguration.FreeMemory.Description
            }
        }, "Memory_Edit");
    }

    /// <summary>
    /// Assembles the read-only memory view for one server. The status evaluation sees the whole
    /// history, while the table shows only the 20 newest samples.
    /// </summary>
    private ApiCollection Memory_Details(string resourceName, string categoryName, string applicationName)
    {
        try
        {
            // Decoding must come before the lookup so the application name matches the configured
            // names.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var (groupConfiguration, server) = GetGroupAndServerFromApplicationName(applicationName);

            if (groupConfiguration == null || server == null)
            {
                return CreateSafeErrorResponse($"The Application: '{applicationName}' does not match any known Windows Server in the current configuration.", null, resourceName);
            }

            MemoryUsage memoryUsage = server.MemoryUsage;
            // A missing history becomes an empty list, so every builder below receives a non-null
            // list.
            var history = server.MemoryUsageLastHistory?.GetData() ?? new List<IStatistic>();

            var historyRows = BuildMemoryHistory(history);
            // The evaluation result feeds both the status display mapping and the summary, so it
            // has to be computed before them.
            var evaluation = EvaluateMemoryStatus(memoryUsage, history, groupConfiguration.FreeMemory);
            var statusDisplay = GetMemoryStatusDisplay(evaluation.Status);
            // The snapshot may come from the newest history sample instead of the live reading;
            // see BuildMemorySnapshot.
            var snapshot = BuildMemorySnapshot(memoryUsage, history);
            var summary = BuildMemorySummary(memoryUsage, evaluation, statusDisplay, snapshot);
            var settings = BuildMemorySettings(groupConfiguration.FreeMemory);
            var metrics = BuildMemoryMetrics(history);
            var hardware = BuildMemoryHardware(server);

            // The Has flags let the template show or hide each section. HasSettings is false when
            // the group has no FreeMemory settings, and HasHistory and HasHardware are false for
            // empty lists.
            var item = new Item
            {
                Data = new
                {
                    ResourceName = resourceName,
                    CategoryName = "Memory",
                    ServerName = server.HostName ?? server.Name,
                    ServerDescription = server.Description,
                    ApplicationName = applicationName,
                    ServerAddress = server.Address,
                    GroupName = groupConfiguration.Name,
                    GroupDescription = groupConfiguration.Description,
                    IsClustered = groupConfiguration.Servers != null && groupConfiguration.Servers.Count > 1,
                    Summary = summary,
                    HasHistory = historyRows.Count > 0,
                    HistoryRows = historyRows,
                    HistoryCount = historyRows.Count,
                    HasMetrics = metrics != null,
                    Metrics = metrics,
                    HasSettings = settings != null,
                    Settings = settings,
                    HasHardware = hardware.Count > 0,
                    Hardware = hardware
                }
            };

            var models = new List<Item> { item };

            return CreateDetailsResponse(models, "Memory_Details");
        }
        catch (Exception e)
        {
            return CreateSafeErrorResponse($"Cannot retrieve memory details for resource '{resourceName}'.", e, resourceName);
        }
    }

    /// <summary>
    /// Saves the free-memory thresholds posted as JSON for the group owning the application.
    /// Decoding runs before the try block, so an exception there is not turned into an error
    /// response.
    /// </summary>
    public ApiCollection SaveMemory(string resourceName, string categoryName, string applicationName, string data)
    {
        StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

        try
        {
            // Only the "Memory" category may use this action; any other category returns an error
            // before the settings are loaded.
            if (!IsCategoryType(categoryName, new[] { "Memory" }))
            {
                return CreateSafeErrorResponse($"The Category: '{categoryName}' does not match any of the Categories implementing the SaveMemory Action.", null, resourceName);
            }

            // Get current settings
            var settings = LoadSettings();

            // Get GroupConfiguration
            var groupConfig = GetGroupAndServerFromApplicationNameFromModel(applicationName, settings).GroupSetting;

            // When no group matches, nothing is saved and an error response is returned.
            if (groupConfig == null)
            {
                return CreateSafeErrorResponse($"Can not find a Windows Server Group Monitoring configuration entry matching the Application name: '{applicationName}'", null, resourceName);
            }

            if (groupConfig != null)
            {
                // Get current Memory Thresholds from JSOn
                var thresholds = JsonConvert.DeserializeObject<MemoryThresholds>(data);

                // Save Thresholds
                groupConfig.FreeMemory.EvaluationType = (FreeEvaluationType)Enum.Parse(typeof(FreeEvaluationType), thresholds.EvaluationType.ToString(), ignoreCase: true);

                // The evaluation type is parsed from the name of the posted value, ignoring case,
                // and an unknown name makes Enum.Parse throw into the catch below. Fixed stores
                // only the MB limits and Percent only the quotas; for any other type both keep
                // their previous values. Enabled and Duration are never changed by this action.
                switch (groupConfig.FreeMemory.EvaluationType)
                {
                    case FreeEvaluationType.Fixed:
                        groupConfig.FreeMemory.WarningLimit = thresholds.WarningLimit;
                        groupConfig.FreeMemory.ErrorLimit = thresholds.ErrorLimit;
                        break;
                    case FreeEvaluationType.Percent:
                        // The posted percentage fields map onto the Quota properties, the names
                        // the evaluation and display code read.
                        groupConfig.FreeMemory.WarningQuota = thresholds.WarningLimitPercentage;
                        groupConfig.FreeMemory.ErrorQuota = thresholds.ErrorLimitPercentage;
                        break;
                }

                // The description is overwritten for every evaluation type, so omitting it from
                // the JSON clears it.
                groupConfig.FreeMemory.Description = thresholds.Description;

                // Save, and refresh settings
                this.SaveSettingsAndRefresh(settings);
            }

            // Success is reported as a bare StatusOk message, unlike the IIS save, which returns a
            // titled item with a template.
            return CreateExecuteResponse(new ExecutedActionMessage { StatusOk = true });
        }
        catch (Exception e)
        {
            return CreateSafeErrorResponse($"Cannot save memory settings for resource: '{resourceName}', application: '{applicationName}'.", e, resourceName);
        }
    }

    /// <summary>
    /// Turns history into at most 20 display rows, newest first. Only MemoryUsageStatistic entries
    /// are kept; other statistic types are skipped.
    /// </summary>
    private static List<object> BuildMemoryHistory(IEnumerable<IStatistic> history)
    {
        var rows = new List<object>();

        if (history == null)
        {
            return rows;
        }

        foreach (MemoryUsageStatistic entry in history.OfType<MemoryUsageStatistic>()
            .OrderByDescending(h => h.LogDateTime)
            .Take(20))
        {
            // Times are converted to local time but formatted with the invariant culture, so the
            // layout does not change with the server locale.
            var timestamp = entry.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat, System.Globalization.CultureInfo.InvariantCulture);
            // Stored values are multiplied by 1024 before byte formatting; a FreeMemory of 2097152
            // becomes 2147483648 bytes.
            var free = Doubles.ConvertByteSizeToString(entry.FreeMemory * 1024d, 1);
            var total = Doubles.ConvertByteSizeToString(entry.TotalMemory * 1024d, 1);
            // A total of zero or less would make the ratio meaningless, so the row shows N/A
            // instead of a percentage.
            var percent = entry.TotalMemory > 0
                ? $"{Math.Round((entry.FreeMemory / entry.TotalMemory) * 100d, 2)} %"
                : "N/A";

            rows.Add(new
            {
                Timestamp = timestamp,
                FreeData = free,
                TotalData = total,
                Percentage = percent
            });
        }

        return rows;
    }

    /// <summary>
    /// Produces the status, message and newest sample time for the details view. The sample time is
    /// computed first so every return path, including the error paths, carries it.
    /// </summary>
    private static (ResourceStatusCode Status, string Message, string LastSample) EvaluateMemoryStatus(MemoryUsage memoryUsage, List<IStatistic> history, FreeQuotaLimit settings)
    {
        string lastSample = string.Empty;

        MemoryUsageStatistic latest = history?
            .OfType<MemoryUsageStatistic>()
            .OrderByDescending(h => h.LogDateTime)
            .FirstOrDefault();

        if (latest != null)
        {
            lastSample = latest.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        // The comparison with true also covers a null memoryUsage, which falls through to the
        // checks below.
        if (memoryUsage?.HasException == true)
        {
            var exceptionMessage = memoryUsage.Exception?.Message ?? "Unable to retrieve memory usage data.";
            return (ResourceStatusCode.Unavailable, exceptionMessage, lastSample);
        }

        if (settings == null)
        {
            return (ResourceStatusCode.Unavailable, "Memory monitoring is not configured for this group.", lastSample);
        }

        // This value only decides whether any data exists at all. The status itself comes from
        // MemoryHelper evaluating the settings against the full history.
        var usageForEvaluation = memoryUsage ?? CreateMemoryUsageFromStatistic(latest);

        // Reached only when there is no live reading and no MemoryUsageStatistic in the history,
        // for example just after start-up.
        if (usageForEvaluation == null)
        {
            return (ResourceStatusCode.Unavailable, "Memory samples are not yet available; try again in a moment.", lastSample);
        }

        var status = MemoryHelper.EvaluateFreeMemory(settings, history, out var resultText);

        // An empty result text is replaced so the summary always has a message to show.
        if (string.IsNullOrWhiteSpace(resultText))
        {
            resultText = "Available memory is within the configured thresholds.";
        }

        return (status, resultText, lastSample);
    }

    /// <summary>
    /// Produces the formatted free, total and used figures. It falls back to the newest history
    /// sample when the live reading is missing or failed, and returns an empty snapshot when
    /// neither exists.
    /// </summary>
    private static MemorySnapshot BuildMemorySnapshot(MemoryUsage memoryUsage, List<IStatistic> history)
    {
        // If live memory usage is not available, fall back to the most recent statistic sample.
        MemoryUsage usage = memoryUsage;

        if ((usage == null || usage.HasException) && history != null)
        {
            var latest = history.OfType<MemoryUsageStatistic>()
                .OrderByDescending(h => h.LogDateTime)
                .FirstOrDefault();

            if (latest != null)
            {
                usage = new MemoryUsage
                {
                    FreeMemory = latest.FreeMemory,
                    TotalMemory = latest.TotalMemory
                };
            }
        }

        if (usage == null)
        {
            return MemorySnapshot.Empty();
        }

        // NaN marks an unknown total. It carries through to usedPercent, and both are rendered as
        // N/A.
        var freePercent = usage.TotalMemory > 0
            ? Math.Round((usage.FreeMemory / usage.TotalMemory) * 100d, 2)
            : double.NaN;

        // Used percent is derived from the rounded free percent; a free percent of 25 gives a used
        // percent of 75.
        var usedPercent = double.IsNaN(freePercent) ? double.NaN : 100d - freePercent;

        var totalBytes = usage.TotalMemory * 1024d;
        var freeBytes = usage.FreeMemory * 1024d;
        // The used amount is clamped at zero so a sample with free above total never shows a
        // negative size.
        var usedBytes = Math.Max(totalBytes - freeBytes, 0d);

        return new MemorySnapshot
        {
            HasData = true,
            Free = Doubles.ConvertByteSizeToString(freeBytes, 1),
            Total = Doubles.ConvertByteSizeToString(totalBytes, 1),
            FreePercent = double.IsNaN(freePercent) ? "N/A" : $"{freePercent} %",
            Used = Doubles.ConvertByteSizeToString(usedBytes, 1),
            UsedPercent = double.IsNaN(usedPercent) ? "N/A" : $"{Math.Round(usedPercent, 2)} %"
        };
    }

    /// <summary>
    /// Flattens the evaluation, the status display and the snapshot into one object for the
    /// template. HasError and ErrorMessage come from the live reading, so an error can appear next
    /// to figures taken from the fallback sample.
    /// </summary>
    private static object BuildMemorySummary(
        MemoryUsage memoryUsage,
        (ResourceStatusCode Status, string Message, string LastSample) evaluation,
        (string Icon, string StyleClass, string Label) statusDisplay,
        MemorySnapshot snapshot)
    {
        return new
        {
            HasData = snapshot.HasData,
            Total = snapshot.Total,
            Free = snapshot.Free,
            FreePercent = snapshot.FreePercent,
            Used = snapshot.Used,
            UsedPercent = snapshot.UsedPercent,
            HasMessage = !string.IsNullOrWhiteSpace(evaluation.Message),
            Message = evaluation.Message,
            HasLastSample = !string.IsNullOrWhiteSpace(evaluation.LastSample),
            LastSample = evaluation.LastSample,
            HasError = memoryUsage?.HasException ?? false,
            ErrorMessage = memoryUsage?.Exception?.Message,
            StatusIcon = statusDisplay.Icon,
            StatusClass = statusDisplay.StyleClass,
            StatusLabel = statusDisplay.Label
        };
    }

    /// <summary>
    /// Maps a status code to an icon, a style class and a label. Any code not listed gets a
    /// question icon and its enum name as the label.
    /// </summary>
    private static (string Icon, string StyleClass, string Label) GetMemoryStatusDisplay(ResourceStatusCode status)
    {
        switch (status)
        {
            case ResourceStatusCode.OK:
                return ("far fa-check-circle", "text-success", "OK");
            case ResourceStatusCode.Warning:
                return ("far fa-exclamation-triangle", "text-warning", "Warning");
            case ResourceStatusCode.Error:
                return ("far fa-times-circle", "text-danger", "Error");
            case ResourceStatusCode.Unavailable:
                return ("far fa-ban", "text-muted", "Unavailable");
            default:
                return ("far fa-question-circle", "text-muted", status.ToString());
        }
    }

    /// <summary>
    /// Describes the configured thresholds. Null settings return null, which Memory_Details turns
    /// into HasSettings being false.
    /// </summary>
    private static object BuildMemorySettings(FreeQuotaLimit settings)
    {
        if (settings == null)
        {
            return null;
        }

        var evaluationLabel = GetMemoryEvaluationLabel(settings.EvaluationType);
        var evaluationIcon = GetMemoryEvaluationIcon(settings.EvaluationType);

        return new
        {
            Enabled = settings.Enabled,
            EnabledLabel = settings.Enabled ? "Enabled" : "Disabled",
            EnabledIcon = settings.Enabled ? "fal fa-toggle-on text-success" : "fal fa-toggle-off text-muted",
            EvaluationType = evaluationLabel,
            EvaluationIcon = evaluationIcon,
            Warning = FormatMemoryThreshold(settings, isWarning: true),
            Error = FormatMemoryThreshold(settings, isWarning: false),
            Duration = settings.Duration,
            DurationFormatted = settings.Duration > 0 ? $"{settings.Duration} seconds" : "Not configured",
            Description = settings.Description ?? string.Empty,
            HasDescription = !string.IsNullOrWhiteSpace(settings.Description)
        };
    }

    /// <summary>
    /// None yields "Not configured" and Percent formats the quotas. Fixed, like any other value,
    /// formats the MB limits, so a warning limit of 512 renders as "512 MB".
    /// </summary>
    private static string FormatMemoryThreshold(FreeQuotaLimit settings, bool isWarning)
    {
        if (settings == null)
        {
            return "N/A";
        }

        if (settings.EvaluationType == FreeEvaluationType.None)
        {
            return "Not configured";
        }

        if (settings.EvaluationType == FreeEvaluationType.Percent)
        {
            var percentage = isWarning ? settings.WarningQuota : settings.ErrorQuota;
            return $"{percentage} %";
        }

        var value = isWarning ? settings.WarningLimit : settings.ErrorLimit;
        return $"{value} MB";
    }

    /// <summary>
    /// Every type other than Fixed and Percent, including None, is shown as "Disabled".
    /// </summary>
    private static string GetMemoryEvaluationLabel(FreeEvaluationType evaluationType)
    {
        switch (evaluationType)
        {
            case FreeEvaluationType.Fixed:
                return "Fixed (MB)";
            case FreeEvaluationType.Percent:
                return "Percentage";
            default:
                return "Disabled";
        }
    }

    /// <summary>
    /// The icons follow the same three-way split as GetMemoryEvaluationLabel.
    /// </summary>
    private static string GetMemoryEvaluationIcon(FreeEvaluationType evaluationType)
    {
        switch (evaluationType)
        {
            case FreeEvaluationType.Fixed:
                return "fal fa-microchip";
            case FreeEvaluationType.Percent:
                return "fal fa-percentage";
            default:
                return "fal fa-ban";
        }
    }

    /// <summary>
    /// Only free and total are copied from the sample; every other MemoryUsage member keeps its
    /// default value.
    /// </summary>
    private static MemoryUsage CreateMemoryUsageFromStatistic(MemoryUsageStatistic statistic)
    {
        if (statistic == null)
        {
            return null;
        }

        return new MemoryUsage
        {
            FreeMemory = statistic.FreeMemory,
            TotalMemory = statistic.TotalMemory
        };
    }

    /// <summary>
    /// Lists the installed memory modules, skipping null entries. Modules are sorted by
    /// DeviceLocator, or by BankLabel when the locator is blank, and a missing or empty list yields
    /// an empty list.
    /// </summary>
    private static List<object> BuildMemoryHardware(WindowsServerEntry windowsServer)
    {
        if (windowsServer?.MemoryModules == null || windowsServer.MemoryModules.Count == 0)
        {
            return new List<object>();
        }

        return windowsServer.MemoryModules
            .Where(m => m != null)
            .OrderBy(m => string.IsNullOrWhiteSpace(m.DeviceLocator) ? m.BankLabel : m.DeviceLocator)
            .Select(CreateMemoryHardwareItem)
            .ToList();
    }

    /// <summary>
    /// Formats one module for display. CapacityBytes is formatted as given, without the 1024 factor
    /// applied to usage values.
    /// </summary>
    private static object CreateMemoryHardwareItem(MemoryModuleInformation module)
    {
        var capacityFormatted = module.CapacityBytes > 0
            ? Doubles.ConvertByteSizeToString(module.CapacityBytes, 1)
            : "N/A";

        // A mismatch is flagged only when both speeds are known and differ; 3200 against 2666 sets
        // it, while a zero on either side never does.
        var warnMismatch = module.ConfiguredClockSpeed > 0
                            && module.Speed > 0
                            && module.ConfiguredClockSpeed != module.Speed;

        // The install date is converted to local time and shown as a date only.
        var installed = module.InstallDate.HasValue
            ? module.InstallDate.Value.ToLocalTime().ToString("yyyy-MM-dd")
            : "N/A";

        return new
        {
            DeviceLocator = string.IsNullOrWhiteSpace(module.DeviceLocator) ? "Unknown" : module.DeviceLocator,
            BankLabel = string.IsNullOrWhiteSpace(module.BankLabel) ? "N/A" : module.BankLabel,
            CapacityFormatted = capacityFormatted,
            SpeedFormatted = module.Speed > 0 ? $"{module.Speed} MHz" : "N/A",
            ConfiguredClockSpeedFormatted = module.ConfiguredClockSpeed > 0 ? $"{module.ConfiguredClockSpeed} MHz" : "N/A",
            WarnMismatch = warnMismatch,
            HasConfiguredClockSpeed = module.ConfiguredClockSpeed > 0,
            HasSpeed = module.Speed > 0,
            FormFactor = string.IsNullOrWhiteSpace(module.FormFactor) ? "N/A" : module.FormFactor,
            Manufacturer = string.IsNullOrWhiteSpace(module.Manufacturer) ? "N/A" : module.Manufacturer,
            PartNumber = string.IsNullOrWhiteSpace(module.PartNumber) ? "N/A" : module.PartNumber,
            SerialNumber = string.IsNullOrWhiteSpace(module.SerialNumber) ? "N/A" : module.SerialNumber,
            HasInstallDate = module.InstallDate.HasValue,
            InstallDateFormatted = installed,
            HasException = module.HasException,
            ExceptionMessage = module.Exception?.Message
        };
    }

    #endregion
}
