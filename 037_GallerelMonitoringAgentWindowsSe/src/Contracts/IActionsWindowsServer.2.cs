using System.ServiceModel;
using System.ServiceModel.Web;

using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.WindowsServer.Models;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    /// <summary>
    /// The full service surface: it merges every action contract, so an operation name declared
    /// twice across these interfaces clashes in one service.
    /// </summary>
    [ServiceContract]
    public interface IActionsWindowsServer : IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog,
        IActionsNetwork, IActionsPowerShell, IMonitorAgentService_Metrics_DynamicValues,
        IActionsCpu, IActionsMemory, IActionsDisk, IActionsPing, IActionsCertificate
        , IActionsIis
        , IActionsDiagnostics
    {
        #region Methods

        /// <summary>
        ///     Gets the details about the specified Monitoragent Windowsserver.
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebGet]
        ApiCollection Edit(string resourceName, string categoryName, string applicationName);
        
        /// <summary>
        /// Details is paged; page is bound from the query string as an int.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection Details(string resourceName, string categoryName, string applicationName, int page);

        /// <summary>
        ///     Saves the description of the specified Monitoragent Windowsserver.
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <param name="data">
        ///     <Uri>ApiCollection</Uri>
        /// </param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveDescription(string resourceName, string categoryName, string applicationName, string data);
        #endregion
        
        /// <summary>
        /// Restarting the server is exposed through WebGet, so a plain GET request on this URL
        /// reaches it.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection RestartServer(string resourceName, string categoryName, string applicationName);
    }
}
