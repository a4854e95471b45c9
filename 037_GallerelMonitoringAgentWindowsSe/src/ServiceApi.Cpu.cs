/*
 * Prepares CPU data for the service API's views and saves CPU threshold edits. Statistic history
 * is filtered to CpuUsageStatistic samples, ordered newest first and turned into anonymous
 * objects: one for a recent-samples list and one for aggregate metrics. Processor hardware details
 * become display strings through small formatting helpers. EvaluateCpuStatus yields a status,
 * message and timestamp tuple, which BuildCpuSummary combines with the icon tuple from
 * GetCpuStatusDisplay. SaveCpu copies posted overall and per-core limits into a freshly loaded
 * settings model before saving it, and Disk_EditDetails builds the disk threshold edit form from a
 * drive override or the group's free-disk limits.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;
using Gallerel.Libraries.Service;

namespace Gallerel.MonitoringAgent.WindowsServer
{
	public partial class ServiceApi : IActionsCpu
	{
		/// <summary>
		/// Maps a <see cref="ResourceStatusCode"/> value to a Font Awesome icon class, CSS color name, and
		/// human-readable label.
		/// </summary>
		private static (string Icon, string CssClass, string Label) GetCpuStatusDisplay(ResourceStatusCode status)
		{
			// Each named status gets a fixed icon, class and label. Unknown is labelled
			// "Unavailable", and any other enum value falls through to a question-circle icon
			// whose label is the enum's own name.
			return status switch
			{
				ResourceStatusCode.OK      => ("far fa-check-circle",          "text-success", "OK"),
				ResourceStatusCode.Warning => ("far fa-exclamation-triangle",  "text-warning", "Warning"),
				ResourceStatusCode.Error   => ("far fa-times-circle",          "text-danger",  "Error"),
				ResourceStatusCode.Unknown => ("far fa-ban",                   "text-muted",   "Unavailable"),
				_                          => ("far fa-question-circle",       "text-muted",   status.ToString())
			};
		}

		/// <summary>
		/// Builds the CPU usage history list (most-recent 20 samples) for the detail view.
		/// </summary>
		private static List<object> BuildCpuHistory(
			IEnumerable<IStatistic> history)
		{
			var historyList = new List<object>();
			// A null history gives an empty list rather than null, so the view can iterate it
			// without a check.
			if (history == null) return historyList;
			// The newest 20 entries of any statistic type are taken before filtering. Non-CPU
			// entries among them are skipped below, so fewer than 20 rows can come back even when
			// more CPU samples exist.
			foreach (var entry in history
				.OrderByDescending(h => h.LogDateTime)
				.Take(20))
			{
				if (entry is CpuUsageStatistic cpuStat)
				{
					// A NaN or negative usage shows as "N/A"; otherwise it is rounded to two
					// decimals, e.g. 37.456 becomes "37.46 %". The timestamp is converted to local
					// time and formatted with the invariant culture.
					historyList.Add(new
					{
						Timestamp = cpuStat.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat, CultureInfo.InvariantCulture),
						Usage     = double.IsNaN(cpuStat.Usage) || cpuStat.Usage < 0
							? "N/A"
							: $"{Math.Round(cpuStat.Usage, 2)} %"
					});
				}
			}
			return historyList;
		}

		/// <summary>
		/// Aggregates every valid CPU sample in the history, not just the 20 shown by
		/// BuildCpuHistory. Returns null when the history is null or no valid sample remains, so
		/// callers must handle null.
		/// </summary>
		private static object BuildCpuMetrics(IEnumerable<IStatistic> history)
		{
			if (history == null) return null;

			// Samples with NaN or negative usage are dropped before averaging, so invalid readings
			// never pull the average, minimum or maximum down.
			var cpuSamples = history.OfType<CpuUsageStatistic>().Where(sample => !double.IsNaN(sample.Usage) && sample.Usage >= 0).OrderByDescending(sample => sample.LogDateTime).ToList();

			if (cpuSamples.Count == 0)
			{
				return null;
			}

			var averageUsage = cpuSamples.Average(sample => sample.Usage);
			var maxUsage = cpuSamples.Max(sample => sample.Usage);
			var minUsage = cpuSamples.Min(sample => sample.Usage);
			// Because the list is sorted newest first, index 0 is the latest sample and the last
			// index is the oldest. Samples at 10:00:00 and 10:05:30 therefore give a window of 5
			// minutes 30 seconds.
			var latestSample = cpuSamples[0];
			var oldestSample = cpuSamples[cpuSamples.Count - 1];
			var sampleWindow = latestSample.LogDateTime - oldestSample.LogDateTime;

			// HasSampleWindow uses the same condition under which FormatSampleWindow returns
			// "Single sample", so the flag and the text agree.
			return new
			{
				Avg = $"{Math.Round(averageUsage, 2)} %",
				Max = $"{Math.Round(maxUsage, 2)} %",
				Min = $"{Math.Round(minUsage, 2)} %",
				SampleCount = cpuSamples.Count,
				HasSampleWindow = cpuSamples.Count > 1 && sampleWindow > TimeSpan.Zero,
				SampleWindow = FormatSampleWindow(sampleWindow, cpuSamples.Count),
				LastMeasuringTimestamp = latestSample.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat, CultureInfo.InvariantCulture),
				FirstMeasuringTimestamp = oldestSample.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat, CultureInfo.InvariantCulture)
			};
		}

		/// <summary>
		/// Returns an empty list, not null, when the server or its processor details are missing.
		/// Null processor entries are skipped, so the list can be shorter than ProcessorDetails.
		/// </summary>
		private static List<object> BuildCpuHardware(WindowsServerEntry windowsServer)
		{
			var hardwareItems = new List<object>();

			if (windowsServer?.ProcessorDetails == null || windowsServer.ProcessorDetails.Count == 0)
			{
				return hardwareItems;
			}

			foreach (var processor in windowsServer.ProcessorDetails)
			{
				if (processor == null)
				{
					continue;
				}

				// Each hardware value falls back to "N/A" or "Unknown" when the agent reported
				// zero, a negative number or blank text.
				var coreDisplay = FormatCoreDisplay(processor.NumberOfCores, processor.NumberOfEnabledCore);
				var threadDisplay = processor.NumberOfLogicalProcessors > 0
					? processor.NumberOfLogicalProcessors.ToString(CultureInfo.InvariantCulture)
					: "N/A";
				var maxClockDisplay = FormatClockSpeedDisplay(processor.MaxClockSpeed);
				var currentClockDisplay = FormatClockSpeedDisplay(processor.CurrentClockSpeed);
				var l2CacheDisplay = FormatCacheDisplay(processor.L2CacheSizeKb);
				var l3CacheDisplay = FormatCacheDisplay(processor.L3CacheSizeKb);
				var socketDisplay = FormatValueOrDefault(processor.Socket, "N/A");
				var architectureDisplay = FormatValueOrDefault(processor.Architecture, "Unknown");
				var virtualizationDisplay = FormatVirtualizationDisplay(processor.VirtualizationFirmwareEnabled, processor.SecondLevelAddressTranslationEnabled);
				var virtualizationClass = GetVirtualizationCssClass(processor.VirtualizationFirmwareEnabled, processor.SecondLevelAddressTranslationEnabled);
				// The tooltip flag is derived from the display text and is false only for the
				// exact "Disabled" label from FormatVirtualizationDisplay. Renaming that label
				// would change this flag.
				var virtualizationEnabled = !string.Equals(virtualizationDisplay, "Disabled", StringComparison.OrdinalIgnoreCase);

				hardwareItems.Add(new {
					Name = FormatValueOrDefault(processor.Name, "Unknown"),
					Manufacturer = FormatValueOrDefault(processor.Manufacturer, "Unknown"),
					Socket = socketDisplay,
					Architecture = architectureDisplay,
					Cores = coreDisplay,
					Threads = threadDisplay,
					MaxClockDisplay = maxClockDisplay,
					CurrentClockDisplay = currentClockDisplay,
					L2CacheDisplay = l2CacheDisplay,
					L3CacheDisplay = l3CacheDisplay,
					Virtualization = virtualizationDisplay,
					VirtualizationClass = virtualizationClass,
					VirtualizationTooltipVisible = virtualizationEnabled,
					Description = processor.Description ?? string.Empty,
					HasDescription = !string.IsNullOrWhiteSpace(processor.Description),
					HasProcessorId = !string.IsNullOrWhiteSpace(processor.ProcessorId),
					ProcessorId = processor.ProcessorId,
					HasException = processor.HasException,
					ExceptionMessage = processor.Exception?.Message
				});
			}

			return hardwareItems;
		}

		/// <summary>
		/// Evaluates the overall CPU status by delegating to <see cref="CpuHelper.EvaluateCpuUsage"/>.
		/// Formats the sample timestamp for display.
		/// Returns a named tuple: (Status, Description, SampleTimestamp).
		/// </summary>
		private static (ResourceStatusCode Status, string Description, string SampleTimestamp) EvaluateCpuStatus(
			CpuUsage cpuUsage,
			List<IStatistic> history,
			CpuUsageLimit settings)
		{
			// The timestamp is computed first so every return path, including the error ones,
			// carries the newest sample's time. It stays empty when there is no history.
			string sampleTimestamp = string.Empty;
			var latestSample = history?.OrderByDescending(h => h.LogDateTime).FirstOrDefault();
			if (latestSample != null)
				sampleTimestamp = latestSample.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat, CultureInfo.InvariantCulture);

			// The order of checks sets precedence: collection exception, missing settings, no
			// samples, disabled monitoring, then the real evaluation. An exception wins even when
			// settings and samples exist.
			if (cpuUsage?.HasException == true)
			{
				var errorMessage = cpuUsage.Exception?.Message ?? "Unable to retrieve CPU usage data.";
				return (ResourceStatusCode.Unknown, errorMessage, sampleTimestamp);
			}

			if (settings == null)
				return (ResourceStatusCode.Unknown, "CPU overall monitoring is not configured for this group.", sampleTimestamp);

			if (history == null || history.Count == 0)
				return (ResourceStatusCode.Unknown, "CPU samples are not yet available; try again in a moment.", sampleTimestamp);

			if (!settings.Enabled)
			{
				// Even when monitoring is disabled, CpuHelper still computes the status so the
				// display shows the raw level. The helper's message is discarded in favour of the
				// disabled notice.
				var rawStatus = CpuHelper.EvaluateCpuUsage(history, settings, out _);
				return (rawStatus, "CPU overall monitoring is disabled for this group.", sampleTimestamp);
			}

			ResourceStatusCode status = CpuHelper.EvaluateCpuUsage(history, settings, out var evaluationMessage);
			if (string.IsNullOrWhiteSpace(evaluationMessage))
			{
				// Fallback text used when the helper gives no message. A Duration of 60 reads
				// "during the last 60 seconds."
				evaluationMessage = $"CPU usage is within configured thresholds during the last {settings.Duration} seconds.";
			}

			return (status, evaluationMessage, sampleTimestamp);
		}

		/// <summary>
		/// Builds the view object from the raw usage, the evaluation tuple and the display tuple.
		/// Usage is printed unrounded, and "Not available" appears when cpuUsage is null or carries
		/// an exception. The Has* flags let the view hide empty parts.
		/// </summary>
		private static object BuildCpuSummary(
			CpuUsage cpuUsage,
			(ResourceStatusCode Status, string Description, string SampleTimestamp) evaluation,
			(string Icon, string CssClass, string Label) statusDisplay)
		{
			return new
			{
				CpuUsageDisplay = cpuUsage != null && !cpuUsage.HasException
					? $"{cpuUsage.Usage} %"
					: "Not available",
				HasEvaluationMessage = !string.IsNullOrWhiteSpace(evaluation.Description),
				EvaluationMessage = evaluation.Description,
				HasSampleTimestamp = !string.IsNullOrWhiteSpace(evaluation.SampleTimestamp),
				SampleTimestamp = evaluation.SampleTimestamp,
				HasUsageException = cpuUsage?.HasException ?? false,
				UsageExceptionMessage = cpuUsage?.Exception?.Message,
				StatusIcon = statusDisplay.Icon,
				StatusClass = statusDisplay.CssClass,
				StatusLabel = statusDisplay.Label
			};
		}

		/// <summary>
		/// Picks the largest unit whose total reaches 1: days and hours to two decimals, minutes to
		/// one, seconds to whole numbers. For example, 90 minutes gives "1.5 hours" and 45 seconds
		/// gives "45 seconds".
		/// </summary>
		private static string FormatSampleWindow(TimeSpan window, int sampleCount)
		{
			if (sampleCount <= 1 || window <= TimeSpan.Zero)
			{
				return "Single sample";
			}

			if (window.TotalDays >= 1)
			{
				return $"{Math.Round(window.TotalDays, 2)} days";
			}

			if (window.TotalHours >= 1)
			{
				return $"{Math.Round(window.TotalHours, 2)} hours";
			}

			if (window.TotalMinutes >= 1)
			{
				return $"{Math.Round(window.TotalMinutes, 1)} minutes";
			}

			return $"{Math.Round(window.TotalSeconds, 0)} seconds";
		}

		/// <summary>
		/// Null settings return null so the view can tell an unconfigured group apart. The Enabled
		/// flag is mapped to both a text and a toggle icon class.
		/// </summary>
		private static object BuildCpuSettings(CpuUsageLimit settings)
		{
			if (settings == null)
			{
				return null;
			}

			return new
			{
				Enabled = settings.Enabled,
				EnabledText = settings.Enabled ? "Enabled" : "Disabled",
				EnabledClass = settings.Enabled ? "fal fa-toggle-on text-success" : "fal fa-toggle-off text-muted",
				WarningLimit = settings.WarningLimit,
				ErrorLimit = settings.ErrorLimit,
				Duration = settings.Duration,
				Description = settings.Description ?? string.Empty,
				HasDescription = !string.IsNullOrWhiteSpace(settings.Description)
			};
		}

		private static string FormatValueOrDefault(string value, string fallback)
		{
			// Null, empty and whitespace-only values are all treated as missing.
			return string.IsNullOrWhiteSpace(value) ? fallback : value;
		}

		private static string FormatClockSpeedDisplay(int mhz)
		{
			if (mhz <= 0)
			{
				return "N/A";
			}

			return $"{mhz} MHz";
		}

		private static string FormatCacheDisplay(int sizeKb)
		{
			if (sizeKb <= 0)
			{
				return "N/A";
			}

			// Uses a divisor of 1024 and switches to MB once the size reaches 1 MB. For example,
			// 512 gives "512 KB", 1536 gives "1.5 MB" and 6144 gives "6 MB".
			var sizeMb = sizeKb / 1024d;
			if (sizeMb >= 1)
			{
				return $"{Math.Round(sizeMb, 2)} MB";
			}

			return $"{sizeKb} KB";
		}

		private static string FormatCoreDisplay(int totalCores, int enabledCores)
		{
			if (totalCores <= 0)
			{
				return "N/A";
			}

			// Shows enabled/total only when the enabled count is known and differs: 6 enabled of 8
			// gives "6/8", while 0 or 8 enabled gives "8".
			if (enabledCores > 0 && enabledCores != totalCores)
			{
				return $"{enabledCores}/{totalCores}";
			}

			return totalCores.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Covers all four combinations: neither flag set, both set, SLAT only and firmware VT
		/// only.
		/// </summary>
		private static string FormatVirtualizationDisplay(bool firmwareEnabled, bool slatEnabled)
		{
			if (!firmwareEnabled && !slatEnabled)
			{
				return "Disabled";
			}

			if (firmwareEnabled && slatEnabled)
			{
				return "Firmware VT + SLAT";
			}

			if (!firmwareEnabled)
			{
				return "SLAT";
			}

			return "Firmware VT";
		}

		private static string GetVirtualizationCssClass(bool firmwareEnabled, bool slatEnabled)
		{
			// Both features give a success colour, exactly one gives a warning colour and none
			// gives a muted colour.
			if (firmwareEnabled && slatEnabled)
			{
				return "text-success";
			}

			if (firmwareEnabled || slatEnabled)
			{
				return "text-warning";
			}

			return "text-muted";
		}

		public ApiCollection SaveCpu(string resourceName, string categoryName, string applicationName, string data)
		{
			try
			{
				// The category is checked against the name as received, before StandardUrlEncoded
				// may rewrite the three names by reference.
				if (!IsCategoryType(categoryName, new[] { "CPU", "CPU - Core" }))
				{
					return CreateSafeErrorResponse($"The Category: '{categoryName}' does not match any of the Categories implementing the SaveCpu Action.", null, resourceName);
				}

				StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

				// Settings are loaded fresh and the group is looked up inside that same model, so
				// the changes below land in the object passed to SaveSettingsAndRefresh.
				var settingsModel = LoadSettings();
				var groupAndServer = GetGroupAndServerFromApplicationNameFromModel(applicationName, settingsModel);

				var groupConfiguration = groupAndServer.Item1;

				if (groupConfiguration != null)
				{

					// Only WarningLimit, ErrorLimit, Duration and Description are copied for the
					// overall and per-core limits. Other fields of the stored limits, such as
					// Enabled, keep their saved values.
					var cpuConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<CpuConfig>(data);

					groupConfiguration.CpuUsageLimitOverall.WarningLimit = cpuConfig.CpuUsageLimitOverall.WarningLimit;
					groupConfiguration.CpuUsageLimitOverall.ErrorLimit = cpuConfig.CpuUsageLimitOverall.ErrorLimit;
					groupConfiguration.CpuUsageLimitOverall.Duration = cpuConfig.CpuUsageLimitOverall.Duration;
					groupConfiguration.CpuUsageLimitOverall.Description = cpuConfig.CpuUsageLimitOverall.Description;

					groupConfiguration.CpuUsageLimitCores.WarningLimit = cpuConfig.CpuUsageLimitCores.WarningLimit;
					groupConfiguration.CpuUsageLimitCores.ErrorLimit = cpuConfig.CpuUsageLimitCores.ErrorLimit;
					groupConfiguration.CpuUsageLimitCores.Duration = cpuConfig.CpuUsageLimitCores.Duration;
					groupConfiguration.CpuUsageLimitCores.Description = cpuConfig.CpuUsageLimitCores.Description;

					SaveSettingsAndRefresh(settingsModel);

					var executedActionMessage = new Libraries.Service.Models.ExecutedActionMessage() { StatusOk = true, };

					return CreateExecuteResponse(executedActionMessage);
				}
				else
				{
					return CreateSafeErrorResponse($"The Application: '{applicationName}' does not match with any of the Applications in the current configuration. The server may have been removed, or it has been recently renamed; then wait and reload the page.", null, resourceName);
				}
			}
			catch (Exception ex)
			{
				// Any exception from deserializing, copying or saving is returned as an error
				// response that carries the exception and the resource name.
				return CreateSafeErrorResponse($"Cannot save CPU monitoring configuration for resource: '{resourceName}'.", ex, resourceName);
			}
		}

		/// <summary>
		/// Returns the threshold edit details for a disk: the specific free-disk
		/// override for the drive when one exists, otherwise the group's global
		/// free-disk limits, together with the current usage snapshot.
		/// </summary>
		internal ApiCollection Disk_EditDetails(string resourceName, string categoryName, string applicationName, Collection collection)
		{
			var (groupConfiguration, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);
			if (windowsServer == null)
			{
				return CreateSafeErrorResponse($"The Application: '{applicationName}' does not match with any one of the Applications in the current configuration.", null, resourceName);
			}

			// Extract the drive/mount-point key from the composite resource name.
			string diskKey = ExtractDiskKey(resourceName);

			// The override and the usage entry are both matched with DiskKeyEquals on the key
			// taken from the resource name, and only the first match of each is used.
			var specific = groupConfiguration.FreeDiskSpecifics?.FirstOrDefault(q => DiskKeyEquals(q.Name, diskKey));
			var freeQuotaLimit = specific;
			var current = windowsServer.DisksUsage?.FirstOrDefault(d => DiskKeyEquals(d.Name, diskKey));

			// A missing usage entry is an error even when a drive override exists.
			if (current == null)
			{
				return CreateSafeErrorResponse($"Cannot find disk usage samples for '{resourceName}' on server '{windowsServer.Name}'.", null, resourceName);
			}

			bool usesGlobalMonitoringValues = true;
			FreeEvaluationType activeEvaluationType;
			FreeQuotaLimit activeFreeQuotaLimit;
			string availableSpaceTestingDescription = string.Empty;
			// When an override exists, its evaluation type, limits and description are used and
			// IsInherited is false. Otherwise a SpecificFreeLimit is built from the group's
			// FreeDisk values, so the response reads the limits the same way in both cases.
			if (freeQuotaLimit != null)
			{
				usesGlobalMonitoringValues = false;
				activeEvaluationType = freeQuotaLimit.EvaluationType;
				activeFreeQuotaLimit = freeQuotaLimit;
				availableSpaceTestingDescription = freeQuotaLimit.Description;
			}
			else
			{
				activeEvaluationType = groupConfiguration.FreeDisk.EvaluationType;
				activeFreeQuotaLimit = new SpecificFreeLimit
				{
					ErrorLimit = groupConfiguration.FreeDisk.ErrorLimit,
					WarningLimit = groupConfiguration.FreeDisk.WarningLimit,
					ErrorQuota = groupConfiguration.FreeDisk.ErrorQuota,
					WarningQuota = groupConfiguration.FreeDisk.WarningQuota
				};
				availableSpaceTestingDescription = groupConfiguration.FreeDisk.Description;
			}

			// An unavailable disk still gets a response, with a message added. The hint about
			// removing the configuration appears only when a drive override is in use.
			bool diskUnavailable = current?.HasException ?? false;
			string unavailableMessage = string.Empty;
			if (diskUnavailable)
			{
				unavailableMessage = "This disk is currently unavailable. " + (current?.Exception?.Message ?? "Unable to retrieve disk data.");
				if (!usesGlobalMonitoringValues)
				{
					unavailableMessage += " You can remove this specific configuration if the disk no longer exists, and it will revert to using the global settings.";
				}
			}

			// ShowGroupName is true only when the group has more than one server, and ServerName
			// prefers HostName over Name. WarningLimit goes out as SoftFinance and ErrorLimit as
			// ErrorFinance.
			return CreateThresholdEditResponse(new
			{
				IsInherited = usesGlobalMonitoringValues,
				DiskUnavailable = diskUnavailable,
				UnavailableMessage = unavailableMessage,
				GroupName = groupConfiguration.Name,
				GroupDescription = groupConfiguration.Description,
				ShowGroupName = groupConfiguration.Servers.Count > 1,
				ServerName = windowsServer.HostName ?? windowsServer.Name,
				ServerAddress = windowsServer.Address,
				ServerDescription = windowsServer.Description,
				ApplicationName = applicationName,
				ResourceName = resourceName,
				Settings = new
				{
					Current = DiskHelper.GetCurrentForSettings(current),
					EvaluationTypes = GetEvaluationTypes(activeEvaluationType),
					SoftFinance = activeFreeQuotaLimit.WarningLimit,
					ErrorFinance = activeFreeQuotaLimit.ErrorLimit,
					WarningQuota = activeFreeQuotaLimit.WarningQuota,
					ErrorQuota = activeFreeQuotaLimit.ErrorQuota,
					AvailableSpaceTestingDescription = availableSpaceTestingDescription,
					CurrentEvaluationType = CreateEvaluationTypeDisplay(activeEvaluationType)
				}
			}, "Disk_Edit");
		}
	}
}
