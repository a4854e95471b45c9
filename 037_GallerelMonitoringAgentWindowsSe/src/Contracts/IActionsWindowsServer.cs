/*
 * Combines every action contract into one service contract and adds server-level edit, paged
 * details, description saving and restart operations. One implementing class therefore serves all
 * of them behind a single endpoint contract.
 */
using System.ServiceModel.Web;
using System.ServiceModel;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    /// <summary>
    /// WCF merges inherited operations into this contract, so operation names must be unique across
    /// every listed interface. A repeated name makes the contract description fail to build when
    /// the service loads.
    /// </summary>
    [ServiceContract]
    public interface IActionsWindowsServer : IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog, IActionsNetwork,IActionsPowerShell, IMonitorAgentService_Metrics_DynamicValues, IBaseContract, IMonitorAgentService, IMetrics, IDynamicValues, IActionsCpu, IActionsMemory, IActionsDisk, IActionsPing, IActionsCertificate, IActionsIis, IActionsDiagnostics
    {
        [OperationContract]
        [WebGet]
        ApiCollection Edit(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection Details(string resourceName, string categoryName, string applicationName, int page);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveDescription(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Restart is a GET, so its three names come from the query string.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection RestartServer(string resourceName, string categoryName, string applicationName);
    }
}
