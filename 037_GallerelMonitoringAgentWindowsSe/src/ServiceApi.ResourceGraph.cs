/*
 * Routes a graph request for one resource to a handler chosen by the resource's category name,
 * passing along the same graph action, response object and crm value for the handler to use. The
 * memory, disk and ping handlers also receive the group configuration.
 */
using Microsoft.Win32.TaskScheduler;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using System;
using System.ServiceModel;
using System.Linq.Expressions;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Response;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    /// <summary>
    /// Represents the service API for the Windows Server Monitoring Agent.
    /// </summary>
    public partial class ServiceApi : MonitoringAgentServiceApiBase
        , IActionsWindowsServer
        , IActionsWindowsServices
        , IActionsWindowsScheduledTasks
        , IActionsEventLog
        , IActionsNetwork
        , IActionsPowerShell
        , IMonitorAgentService_Metrics_DynamicValues
        , IActionsCpu
        , IActionsMemory
        , IActionsDisk
        , IActionsPing
        , IActionsCertificate
        , IActionsIis
        , IActionsDiagnostics
    {
        /// <summary>
        /// The response is not returned; it is the object passed on to the chosen handler. Both r
        /// and crm are dynamic, so member lookups on them resolve at run time.
        /// </summary>
        private void ProcessResourceGraph(dynamic r, GraphAction graphAction, GraphLineResponse response, GroupConfiguration group, dynamic crm)
        {
            // The checks run in order and only the first matching category is handled; a category
            // that matches none of the six leaves this method doing nothing.
            if (Strings.Compare(r.CategoryName, "Memory"))
            {
                ProcessMemoryGraph(graphAction, response, group, crm);
            }
            else if (Strings.Compare(r.CategoryName, "CPU"))
            {
                // The whole-CPU handler gets no resource name, unlike the per-core branch below,
                // which also passes r.Name.
                ProcessCpuGraph(graphAction, response, crm);
            }
            else if (Strings.Compare(r.CategoryName, "CPU - Core"))
            {
                ProcessCpuCoreGraph(r.Name, graphAction, response, crm);
            }
            else if (Strings.Compare(r.CategoryName, "Disk"))
            {
                // The disk and ping handlers take both the resource name and the group
                // configuration.
                ProcessDiskGraph(r.Name, graphAction, response, group, crm);
            }
            else if (Strings.Compare(r.CategoryName, "Network"))
            {
                ProcessNetworkGraph(r.Name, graphAction, response, crm);
            }
            else if (Strings.Compare(r.CategoryName, "Ping"))
            {
                ProcessPingGraph(r.Name, graphAction, response, group, crm);
            }
        }
    }
}
