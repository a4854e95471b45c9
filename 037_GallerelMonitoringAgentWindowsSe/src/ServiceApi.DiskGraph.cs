/*
 * Fills a disk graph response for a resource named with a "Free space " prefix. It sets the chart
 * name and a gigabyte y-axis, takes the drive key from the resource name, and continues only when
 * the monitored object has both usage history and metrics for that key. Otherwise the response
 * keeps just its name and options. When it continues, it uses metrics data, or the last usage
 * history if that is null, to label the timeline, then draws a free or a used disk chart.
 */
using log4net;
using Microsoft.Win32.TaskScheduler;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.Libraries.Models.Generic.Metrics.Options;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Flurl;
using Flurl.Http;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using Gallerel.Libraries.Common;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    /// <summary>
    /// <see href="https://msdn.microsoft.com/en-us/library/framework/windows-services/how-to-install-and-uninstall-services" /> 
    /// </summary>
    public partial class ServiceApi : MonitoringAgentServiceApiBase,
        IActionsWindowsServer,
        IActionsWindowsServices,
        IActionsWindowsScheduledTasks,
        IActionsEventLog,
        IActionsNetwork,
        IActionsPowerShell,
        IActionsCpu,
        IActionsMemory,
        IActionsDisk,
        IActionsPing,
        IActionsCertificate,
        IActionsIis,
        IActionsDiagnostics
    {
        #region Disk

        // Returns what a graph should look like based on metadata from monitored object.
        private void ProcessDiskGraph(string resourceName, GraphAction graphAction, GraphLineResponse response, GroupConfiguration group, dynamic crm)
        {
            response.Name = "Disk";
            response.Options = GetTimeScale(graphAction, new List<IYAxesScale> { new LineYAxesLable("Gigabyte") });
            // Strips the first 11 characters without checking that they match, so "Free space C:"
            // gives "C:". A name shorter than the prefix makes Substring throw.
            var driveLetter = resourceName.Substring("Free space ".Length);

            // Both dictionaries must hold the key, because later steps index both. crm is dynamic,
            // so these members are resolved only at runtime.
            if (crm.DisksUsageLastHistory.ContainsKey(driveLetter) && crm.DisksMetrics.ContainsKey(driveLetter))
            {
                List<IStatistic> data = GetMetrics(graphAction, crm.DisksMetrics[driveLetter]);
                // A null result from GetMetrics falls back to the stored history for the drive.
                if (data == null)
                {
                    data = crm.DisksUsageLastHistory[driveLetter].GetData();
                }

                // Set Lables for X -Axes/Timeline.
                PopulateLabelsIfEmpty(response, data);

                // Exact, case-sensitive match. Null options or any other name use the used-space
                // chart.
                if (graphAction.Options != null && graphAction.Options.Name == "Free disk chart")
                {
                    // Present in free space.
                    ProcessFreeDiskChart(data, driveLetter, response, group, crm);
                }
                else
                {
                    ProcessUsedDiskChart(data, driveLetter, response, group, crm);
                }
            }
        }
        #endregion

    }
}
