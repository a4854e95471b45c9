/*
 * Builds a CPU line-graph response for one core key. It sets the name and a percent y-axis time
 * scale, takes the core's statistics from the action-based metrics or else the stored history, and
 * appends them as one coloured dataset.
 */
#pragma warning disable IDE1006 // Naming Styles

namespace Gallerel.MonitoringAgent.WindowsServer
{
	using Gallerel.Libraries.Models.Generic.Metrics.Control;
	using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
	using Gallerel.MonitoringAgent.WindowsServer.Helpers;

	using System.Collections.Generic;

	public partial class ServiceApi
	{
		private static void ProcessCpuCoreGraph(string key, GraphAction graphAction, Libraries.Models.Generic.Metrics.Response.GraphLineResponse response, dynamic crm)
		{
			response.Name = "CPU";
			response.Options = GetTimeScale(graphAction, new List<IYAxesScale> {
				new LineYAxesLable("%")
			});

			// When the key is absent, no dataset is added, so the response carries only its name
			// and options.
			if (crm.CpuUsageCoresHistory.ContainsKey(key))
			{
				var cpuUsageCoresHistory = (List<Models.Data.Interfaces.IStatistic>)GetMetrics(graphAction, crm.CpuCoresMetrics[key]);

				// A null result from GetMetrics falls back to the whole stored history for this
				// key.
				if (cpuUsageCoresHistory == null)
				{
					cpuUsageCoresHistory = (List<Models.Data.Interfaces.IStatistic>)crm.CpuUsageCoresHistory[key].GetData();
				}

				PopulateLabelsIfEmpty(response, cpuUsageCoresHistory);

				var dataSet = CpuHelper.ConvertToLineIntDataSet(cpuUsageCoresHistory, key);
				// The dataset is converted with the key as its series identity, then given the
				// default CPU colour before being appended.
				dataSet = DataSetHelper.SetCPUColor(dataSet, Libraries.Models.Generic.Metrics.Colors.DefaultColor.Default);

				response.Datasets.Add(dataSet);
			}
		}
	}
}
