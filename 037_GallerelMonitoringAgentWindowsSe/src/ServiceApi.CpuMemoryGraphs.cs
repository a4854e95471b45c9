/*
 * Builds the free-memory and CPU line graphs for monitored resources. ProcessMemoryGraph and
 * ProcessCpuGraph each set the response name and time-scale options, then ask GetMetrics for the
 * resource's history. When GetMetrics returns null they fall back to the resource's last-history
 * buffer. They fill the labels from that series only if none exist yet, and append one dataset.
 * Because both methods add to the passed response, calling one per resource builds a multi-series
 * graph on a shared label axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LazyCache;

using log4net;

using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.Helpers;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

using IMetrics = Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent.IMetrics;
using CertificateHelper = Gallerel.MonitoringAgent.WindowsServer.Helpers.CertificateHelper;
using NetworkHelper = Gallerel.MonitoringAgent.WindowsServer.Helpers.NetworkHelper;
using PowerShellHelper = Gallerel.MonitoringAgent.WindowsServer.Helpers.PowerShellHelper;
using IisHelper = Gallerel.MonitoringAgent.WindowsServer.Helpers.IisHelper;

namespace Gallerel.MonitoringAgent.WindowsServer
{
	public partial class ServiceApi : MonitoringAgentServiceApiBase, IActionsWindowsServer, IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog, IActionsNetwork, IActionsPowerShell, IMonitorAgentService_Metrics_DynamicValues, IDynamicValues,
		IActionsCpu, IActionsMemory, IActionsDisk, IActionsPing, IActionsCertificate, IActionsIis, IActionsDiagnostics
	{
		/// <summary>
		/// Applies a status-based color to a free-memory line graph dataset.
		/// </summary>
		private static Libraries.Models.Generic.Metrics.DataSet.LineDoubleDataSet ApplyStatusCodeColor(
			Libraries.Models.Generic.Metrics.DataSet.LineDoubleDataSet dataSet,
			ResourceStatusCode code)
		{
			// Warning maps to orange and Error to red; any other code returns the dataset
			// unchanged, keeping whatever color the converter set.
			if (code == ResourceStatusCode.Warning)
			{
				return Helpers.DataSetHelper.SetColor(dataSet, Libraries.Models.Generic.Metrics.Colors.DefaultColor.Orange);
			}

			if (code == ResourceStatusCode.Error)
			{
				return Helpers.DataSetHelper.SetColor(dataSet, Libraries.Models.Generic.Metrics.Colors.DefaultColor.Red);
			}

			return dataSet;
		}

		/// <summary>
		/// Applies an alternating blue/teal color to a graph dataset based on its dataset count.
		/// </summary>
		private static Libraries.Models.Generic.Metrics.DataSet.LineDoubleDataSet ApplyAlternatingColor(
			Libraries.Models.Generic.Metrics.DataSet.LineDoubleDataSet dataSet,
			int datasetCount)
		{
			// datasetCount is the number of datasets already in the response, so the first series
			// (0) is teal blue, the second (1) blue, the third teal blue again.
			if (datasetCount % 2 == 0)
			{
				return Helpers.DataSetHelper.SetColor(dataSet, Libraries.Models.Generic.Metrics.Colors.DefaultColor.TealBlue);
			}

			return Helpers.DataSetHelper.SetColor(dataSet, Libraries.Models.Generic.Metrics.Colors.DefaultColor.Blue);
		}

		/// <summary>
		/// Populates graph labels from statistics history when the labels list is empty.
		/// </summary>
		private static void PopulateLabelsIfEmpty(
			GraphLineResponse response,
			List<IStatistic> history)
		{
			// Labels come only from the first series added; later resources reuse them, so their
			// points are plotted against the first history's timestamps.
			if (response.Labels.Count == 0)
			{
				foreach (var stat in history)
				{
					response.Labels.Add(GetUnixTime(stat));
				}
			}
		}

		private void ProcessMemoryGraph(
			Libraries.Models.Generic.Metrics.Control.GraphAction graphAction,
			GraphLineResponse response,
			GroupConfiguration group,
			dynamic crm)
		{
			response.Name = "Free Memory";

			response.Options = GetTimeScale(
				graphAction,
				new List<Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale.IYAxesScale>
				{
					new Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale.LineYAxesLable("Gigabyte")
				});

			// crm is dynamic, so MemoryMetrics and the fallback history are bound at runtime and a
			// missing member throws only when reached.
			List<IStatistic> memoryMetrics = GetMetrics(graphAction, crm.MemoryMetrics);

			// A null result switches to the last-history buffer; an empty list is kept as is.
			if (memoryMetrics == null)
			{
				// Fallback style usage when using other 
				memoryMetrics = crm.MemoryUsageLastHistory.GetData();
			}

			PopulateLabelsIfEmpty(response, memoryMetrics);

			// The last argument is true when the graph action covers more than one resource;
			// _settings is passed by ref, so the helper can change the instance field.
			Libraries.Models.Generic.Metrics.DataSet.LineDoubleDataSet dataSet = Helpers.MemoryHelper.ConvertFreeToLineIntDataSet(
				ref this._settings,
				memoryMetrics,
				crm.Name,
				graphAction.Resources.Count > 1);

			// Only the status code is used; the out value is discarded.
			var statusCode = MemoryHelper.EvaluateFreeMemory(
				group.FreeMemory,
				memoryMetrics,
				out _);

			dataSet = ApplyStatusCodeColor(dataSet, statusCode);

			// Alternating colors apply only to Ok datasets, so orange or red status colors are not
			// overwritten.
			if (statusCode == ResourceStatusCode.Ok)
			{
				dataSet = ApplyAlternatingColor(dataSet, response.Datasets.Count);
			}

			response.Datasets.Add(dataSet);
		}

		/// <summary>
		/// Takes no group configuration, so CPU series get no status coloring.
		/// </summary>
		private static void ProcessCpuGraph(
			Libraries.Models.Generic.Metrics.Control.GraphAction graphAction,
			GraphLineResponse response,
			dynamic crm)
		{
			response.Name = "CPU";

			response.Options = GetTimeScale(
				graphAction,
				new List<Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale.IYAxesScale>
				{
					new Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale.LineYAxesLableTicksBeginAtZeroScale("%")
				});

			List<IStatistic> cpuOverallMetrics = GetMetrics(graphAction, crm.CpuOverallMetrics);

			if (cpuOverallMetrics == null)
			{
				// Fallback style usage when using other 
				cpuOverallMetrics = crm.CpuUsageOverallLastHistory.GetData();
			}

			PopulateLabelsIfEmpty(response, cpuOverallMetrics);

			// Every resource's CPU series gets the same "CPU Overall" label and is colored blue
			// regardless of how many datasets exist.
			var dataSet = Helpers.CpuHelper.ConvertToLineIntDataSet(cpuOverallMetrics, "CPU Overall");
			dataSet = Helpers.DataSetHelper.SetCPUColor(dataSet, Libraries.Models.Generic.Metrics.Colors.DefaultColor.Blue);

			response.Datasets.Add(dataSet);
		}
	}
}
