using System.ServiceModel;
using System.ServiceModel.Web;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts;
/// <summary>
/// JSON web service contract for saving CPU thresholds on a named resource.
/// </summary>
[ServiceContract]
public interface IActionsCpu
{

    /// <summary>
    /// Save CPU thresholds.
    /// </summary>
    /// <param name="resourceName"></param> 
    /// <param name="categoryName"></param> 
    /// <param name="applicationName"></param> 
    /// <param name="data"></param> 
    /// <returns>Result</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ApiCollection SaveCpu(string resourceName, string categoryName, string applicationName, string data);
}
