/*
 * Reads network details over GET and saves network thresholds over POST, with JSON formats and the
 * payload in data.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    [ServiceContract] 
    public interface IActionsNetwork
    {
        /// <summary>
        /// WebGet has no UriTemplate here, so the three names arrive as query-string parameters
        /// named after the arguments.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection Network_Details(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveNetworkThresholds(string resourceName, string categoryName, string applicationName, string data);
    }
}
