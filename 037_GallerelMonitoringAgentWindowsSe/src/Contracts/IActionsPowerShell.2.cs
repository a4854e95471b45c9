using System.ServiceModel;
using System.ServiceModel.Web;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.WindowsServer.Models;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    /// <summary>
    /// Listing and running PowerShell action scripts for one application.
    /// </summary>
    [ServiceContract]
    public interface IActionsPowerShell
    {
        /// <summary>
        ///     Gets the PowerShell action scripts for the specified application.
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebGet]
        ApiCollection PowerShell_ActionScripts(string resourceName, string categoryName, string applicationName);

        /// <summary>
        ///     Execute a PowerShell script.
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <param name="data">The body message describing the actionscript.</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection PowerShell_ExecuteActionScript(
            string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        ///     Execute a PowerShell script.
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection PowerShell_ExecuteActionScript_First(
            string resourceName, string categoryName, string applicationName);

        /// <summary>
        ///     Execute a PowerShell script.
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection PowerShell_ExecuteActionScript_Last(
            string resourceName, string categoryName, string applicationName);
    }
}
