/*
 * Builds line-chart datasets from one disk's statistic history and appends them to a chart
 * response. Each method converts the history for the disk named by key into a dataset through
 * DiskHelper. It then finds that disk's current usage record in crm.DisksUsage, evaluates its
 * free-space status against the group configuration, and colors the dataset by that status. The
 * free chart adds one dataset. The used chart adds the used dataset and then a total-capacity
 * dataset.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using System.Collections;
using Newtonsoft.Json.Schema;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using System.Security.AccessControl;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    /// <summary>
    /// Service API for the monitoring agent.
    /// <para>
    /// Implementing <see cref="IMonitorAgentService_Metrics_DynamicValues"/>
    /// </para>
    /// <para>
    /// Implementing <see cref="IActionsWindowsServer"/>, <see cref="IActionsWindowsServices"/>, <see cref="IActionsWindowsScheduledTasks"/>,
    /// <see cref="IActionsEventLog"/>, <see cref="IActionsNetwork"/>, <see cref="IActionsPowerShell"/>,
    /// <see cref="IActionsCpu"/>, <see cref="IActionsMemory"/>, <see cref="IActionsDisk"/>, <see cref="IActionsPing"/>, <see cref="IActionsCertificate"/>,
    /// </para>
    /// <para>
    /// Implementing <see cref="IActionsIis"/>, <see cref="IActionsDiagnostics"/>
    /// </para>
    /// </summary>
    public partial class ServiceApi : MonitoringAgentServiceApiBase, Contracts.IActionsWindowsServer, Contracts.IActionsWindowsServices, Contracts.IActionsWindowsScheduledTasks, Contracts.IActionsEventLog, Contracts.IActionsNetwork, Contracts.IActionsPowerShell, Contracts.IActionsCpu, Contracts.IActionsMemory, Contracts.IActionsDisk, Contracts.IActionsPing, Contracts.IActionsCertificate, Contracts.IActionsIis, Contracts.IActionsDiagnostics
    {
        /// <summary>
        /// Process the free disk chart.
        /// </summary>
        private void ProcessFreeDiskChart(List<IStatistic> history, string key, GraphLineResponse response, GroupConfiguration group, dynamic crm)
        {
            // The instance field _settings is passed by ref, so the converter can change the
            // settings that later calls on this instance see.
            var freeSpace = DiskHelper.ConvertFreeToLineIntDataSet(ref _settings, history, key);
            // crm.DisksUsage is read dynamically, and the first entry whose Name equals key is
            // taken; when none matches the result is null, and it is passed to the evaluation
            // unchanged.
            dynamic disk = ((IEnumerable)crm.DisksUsage).Cast<object>().FirstOrDefault(d => ((dynamic)d).Name == key);
            // The status message from the out parameter is discarded, so only the status code
            // decides the coloring.
            var status = DiskHelper.EvaluateFreeDiskSpace(group, disk, out string _);

            freeSpace = ApplyStatusCodeColor(freeSpace, status);

            // This runs after ApplyStatusCodeColor, so an OK status always ends up green whatever
            // color that call set.
            if (status == ResourceStatusCode.OK)
                freeSpace = DataSetHelper.SetColor(freeSpace, DefaultColor.Green);


            response.Datasets.Add(freeSpace);
        }

        /// <summary>
        /// Process the used disk chart.
        /// </summary>
        private void ProcessUsedDiskChart(List<IStatistic> history, string key, GraphLineResponse response, GroupConfiguration group, dynamic crm)
        {
            var usedSpace = DiskHelper.ConvertUsedToLineIntDataSet(ref _settings, history, key);
            dynamic disk = ((IEnumerable)crm.DisksUsage).Cast<object>().FirstOrDefault(d => ((dynamic)d).Name == key);
            // The used chart is colored by the same free-space evaluation as the free chart, so
            // both charts show one status for a disk.
            var status = DiskHelper.EvaluateFreeDiskSpace(group, disk, out string _);

            usedSpace = ApplyStatusCodeColor(usedSpace, status);

            if (status == ResourceStatusCode.OK)
                usedSpace = DataSetHelper.SetColor(usedSpace, DefaultColor.Green);

            response.Datasets.Add(usedSpace);

            var totalSpace = DiskHelper.ConvertTotalToLineIntDataSet(ref _settings, history, key);
            // The total-capacity line is always red whatever the status, and it is added after the
            // used line, so the response holds used and then total.
            totalSpace = DataSetHelper.SetColor(totalSpace, DefaultColor.Red);

            response.Datasets.Add(totalSpace);
        }
    }
}
