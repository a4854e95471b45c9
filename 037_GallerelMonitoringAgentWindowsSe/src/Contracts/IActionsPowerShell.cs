/*
 * Lists action scripts over GET and runs them over POST. The general runner takes a data string.
 * The First and Last variants take only the three target names, so nothing in those calls selects
 * a script beyond the names.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    [ServiceContract]
    public interface IActionsPowerShell
    {
        /// <summary>
        /// There is no UriTemplate, so the three names are read from query-string parameters of the
        /// same names.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection PowerShell_ActionScripts(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection PowerShell_ExecuteActionScript(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection PowerShell_ExecuteActionScript_First(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection PowerShell_ExecuteActionScript_Last(string resourceName, string categoryName, string applicationName);
    }
}
