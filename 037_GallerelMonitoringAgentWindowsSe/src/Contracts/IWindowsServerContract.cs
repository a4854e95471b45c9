/*
 * Declares the agent's Windows Server web service contract. It is one WCF interface that merges
 * the action, metric and dynamic-value interfaces it extends with its own per-resource operations.
 * Every operation declared here names its target by resource, category and application and returns
 * an ApiCollection. Reads, restart and removals are GET requests whose arguments come from the
 * query string. Saves are JSON POSTs that also carry a data string.
 */
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{


    /// <summary>
    /// Because this interface extends all the listed interfaces, a service class that implements it
    /// must also implement every operation they declare.
    /// </summary>
    [ServiceContract]
    public interface IWindowsServerContract : IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog, IActionsNetwork, IActionsPowerShell, IMonitorAgentService_Metrics_DynamicValues, IBaseContract, IMonitorAgentService, IMetrics, IDynamicValues, IActionsIis, IActionsDiagnostics
    {
        [OperationContract]
        [WebGet]
        ApiCollection Edit(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// The save operations share one shape: the three names pick the resource, and data holds
        /// the values to store as a single string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveMemory(string resourceName, string categoryName, string applicationName, string data);
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveCpu(string resourceName, string categoryName, string applicationName, string data);
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveDiskThresholds(string resourceName, string categoryName, string applicationName, string data);
       
        /// <summary>
        /// The page value arrives as query-string text and must parse as an integer for the call to
        /// be dispatched.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection Details(string resourceName, string categoryName, string applicationName, int page);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveCertificateThreshold(string resourceName, string categoryName, string applicationName, string data);
        
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SavePingThresholds(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveDescription(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// As a GET, this is invoked by a plain request that carries the three names in its query
        /// string and has no body.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection RestartServer(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// The removals of a specific certificate or disk configuration (IActionsCertificate,
        /// IActionsDisk), whose save operations this contract declares itself.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection Certificate_RemoveSpecific(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection Disk_RemoveSpecific(string resourceName, string categoryName, string applicationName);

    }
}
