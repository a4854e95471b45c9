using System.ServiceModel;
using System.ServiceModel.Web;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts;
/// <summary>
/// Web service contract for clearing and paging the diagnostics buffer of a resource.
/// </summary>
[ServiceContract]
public interface IActionsDiagnostics
{

    /// <summary>
    /// Clear recent events from Internal Buffer
    /// </summary>
    /// <param name="resourceName"></param> 
    /// <param name="categoryName"></param> 
    /// <param name="applicationName"></param> 
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ApiCollection Diagnostics_Clear(string resourceName, string categoryName, string applicationName);

    /// <summary>
    /// View Diagnostics
    /// </summary>
    /// <param name="resourceName"></param> 
    /// <param name="categoryName"></param> 
    /// <param name="applicationName"></param> 
    /// <param name="page">integer to signal which page number should be displayed. 0 -> 1 = first, 1 -> 2 = second and so on</param>
    /// <param name="filter">text. Filter messages to get a view that matches the filter</param>
    /// <param name="pageSize">The number of items to get that will populate a Page.</param>
    /// <returns></returns>
    [OperationContract]
    [WebGet]
    ApiCollection Diagnostics_View(string resourceName, string categoryName, string applicationName, int page, string filter, int pageSize);

}
