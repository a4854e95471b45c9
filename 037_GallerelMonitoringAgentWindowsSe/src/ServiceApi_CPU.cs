/*
 * Serves two CPU actions for a server group, a threshold edit form and a details view. Both
 * resolve the group and Windows server from the application name and return an error response when
 * either is missing. The edit action copies the group's overall and per-core CPU limits into the
 * "CPU_Edit" template. The details action reads the server's current overall usage and last
 * history, builds history, hardware, metrics, status, summary and settings parts from them, and
 * returns the result through the "CPU_Details" template.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Management;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer
{
	public partial class ServiceApi
	{
		#region Action methods

		/// <summary>
		/// Builds the model for the CPU threshold edit form from the group's CpuUsageLimitOverall
		/// and CpuUsageLimitCores settings, after the same application lookup that CPU_Details
		/// performs.
		/// </summary>
		private ApiCollection CPU_EditThreshold(string resourceName, string applicationName)
		{
			// As in CPU_Details, an unknown application returns an error response.
			var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

			if (group == null || windowsServer == null)
			{
				return CreateSafeErrorResponse(
					$"The Application: '{applicationName}' does not match any known Windows Server in the current configuration.",
					null,
					resourceName);
			}

			// Each enabled flag is sent twice: as the strings "checked" and "readonly" (or empty)
			// for direct insertion into the form, and as booleans. IsEnvironment counts every
			// server in the group, enabled or not.
			return CreateThresholdEditResponse(
				new
				{
					resourceName = windowsServer.HostName,
					hostNameOrAddress = windowsServer.Address,
					application = applicationName,
					metric = resourceName,// We need to map the metric to the correct warning and error span
					monitorDescription = windowsServer.Description,
					groupName = group.Name,
					groupDescription = group.Description,
					IsEnvironment = group.Servers.Count > 1,
					// Values
					values = new
					{
						overallEnabled = group.CpuUsageLimitOverall.Enabled ? "checked" : string.Empty,
						overallReadOnly = group.CpuUsageLimitOverall.Enabled ? "" : "readonly",
						coresEnabled = group.CpuUsageLimitCores.Enabled ? "checked" : string.Empty,
						coresReadonly = group.CpuUsageLimitCores.Enabled ? string.Empty : "readonly",

						OverallEnabled = group.CpuUsageLimitOverall.Enabled,
						CoresEnabled = group.CpuUsageLimitCores.Enabled,

						// Threshold values
						overallWarningValue = group.CpuUsageLimitOverall.WarningLimit,
						overallErrorValue = group.CpuUsageLimitOverall.ErrorLimit,
						overallDuration = group.CpuUsageLimitOverall.Duration,
						coresWarningValue = group.CpuUsageLimitCores.WarningLimit,
						coresErrorValue = group.CpuUsageLimitCores.ErrorLimit,
						coresDuration = group.CpuUsageLimitCores.Duration,

						// Description fields
						overallDescription = group.CpuUsageLimitOverall.Description,
						coresDescription = group.CpuUsageLimitCores.Description
					}
				},
				"CPU_Edit");
		}

		/// <summary>
		/// Implementation for Get Details for CPU Usage.
		/// </summary>
		/// <param name="resourceName">Name of the CPU resource</param>
		/// <param name="categoryName">Category name</param>
		/// <param name="applicationName">The application/server group name</param>
		/// <returns>API Collections</returns>
		private ApiCollection CPU_Details(string resourceName, string categoryName, string applicationName)
		{
			try
			{
				// Decodes the three parameters in place, so the lookup and every message below use
				// the decoded values.
				StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

				var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

				if (group == null || windowsServer == null)
				{
					return CreateSafeErrorResponse(
						$"The Application: '{applicationName}' does not match any known Windows Server in the current configuration.",
						null,
						resourceName);
				}

				// Get CPU usage data
				var cpuUsage = windowsServer.CpuUsageOverall;
				// A server with no history yields an empty list, so the builders and the
				// evaluation below never get null.
				var cpuHistory = windowsServer.CpuUsageOverallLastHistory?.GetData() ?? new List<IStatistic>();

				// Build response components
				var historyEntries = BuildCpuHistory(cpuHistory);
				// The builder results are tested later through their Count or a null check to set
				// the has* flags in the response.
				var hardwareDetails = BuildCpuHardware(windowsServer);
				var metricsData = BuildCpuMetrics(cpuHistory);

				// Evaluate status and thresholds
				var evaluation = EvaluateCpuStatus(cpuUsage, cpuHistory, group.CpuUsageLimitOverall);
				// The display depends on the status returned by EvaluateCpuStatus, which judges
				// current usage and history against the group's overall limit only; the per-core
				// limit is not used in this view.
				var statusDisplay = GetCpuStatusDisplay(evaluation.Status);
				var summaryData = BuildCpuSummary(cpuUsage, evaluation, statusDisplay);
				// Settings come from the overall limit only, matching the limit used in the
				// evaluation.
				var thresholdSettings = BuildCpuSettings(group.CpuUsageLimitOverall);

				// Create response data object
				var detailsData = new
				{
					// Basic resource information
					resourceName,
					category = "CPU",
					serverName = windowsServer.HostName ?? windowsServer.Name,
					serverDescription = windowsServer.Description,
					applicationName,
					serverAddress = windowsServer.Address,
					groupName = group.Name,
					groupDescription = group.Description,
					hasMultipleServers = group.Servers != null && group.Servers.Count(s => s.Enabled) > 1,

					// Summary information
					summary = summaryData,

					// Historical data
					hasHistoricalData = historyEntries.Count > 0,
					historicalData = historyEntries,
					dataPointsCount = historyEntries.Count,

					// Metrics data for graph
					hasMetricsData = metricsData != null,
					metricsData = metricsData,

					// Settings and thresholds
					hasSettingsData = thresholdSettings != null,
					thresholdSettings,

					// Hardware details
					hasHardwareData = hardwareDetails.Count > 0,
					hardwareDetails
				};

				// Prepare response
				var items = new List<Item>
				{
					new Item
					{
						// The whole details object is returned as the single item of the
						// collection.
						Data = detailsData
					}
				};

				return CreateDetailsResponse(items, "CPU_Details");
			}
			catch (Exception ex)
			{
				// Any exception in the steps above becomes an error response that carries the
				// exception and the resource name.
				return CreateSafeErrorResponse(
					$"Cannot retrieve CPU details for resource '{resourceName}'.", 
					ex, 
					resourceName);
			}
		}

		#endregion
	}
}
