using System.ServiceModel;
using System.ServiceModel.Web;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts;
/// <summary>
/// JSON web service contract for certificate thresholds, addressed by resource, category and
/// application name.
/// </summary>
[ServiceContract]
public interface IActionsCertificate
{

    /// <summary>
    /// Save specific missing certificate thresholds.
    /// </summary>
    /// <param name="resourceName"></param> 
    /// <param name="categoryName"></param> 
    /// <param name="applicationName"></param> 
    /// <param name="data"></param> 
    /// <returns>Result</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ApiCollection SaveCertificateThreshold(string resourceName, string categoryName, string applicationName, string data);

    /// <summary>
    /// Remove Specific returns a copy of the ApiCollection with an updated Items
    /// in which all deleted (removed) items has been filtered away.
    /// </summary>
    /// <remarks>The Client should build new Items View in the client application based on the filtered list (Items).</remarks>
    /// <param name="resourceName"></param> 
    /// <param name="categoryName"></param> 
    /// <param name="applicationName"></param> 
    /// <returns>Result</returns>
    [OperationContract]
    [WebGet]
    ApiCollection Certificate_RemoveSpecific(string resourceName, string categoryName, string applicationName);


}
