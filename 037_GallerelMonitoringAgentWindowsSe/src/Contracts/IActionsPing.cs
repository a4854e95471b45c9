/*
 * A single POST endpoint saves ping thresholds for the item named by resource, category and
 * application, with JSON formats and the payload in data.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;


namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    [ServiceContract]
    public interface IActionsPing
    {
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SavePingThresholds(string resourceName, string categoryName, string applicationName, string data);
    }
}
