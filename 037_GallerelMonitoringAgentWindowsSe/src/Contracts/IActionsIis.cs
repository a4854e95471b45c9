/*
 * Declares the web-callable IIS actions: three log clean-up operations that differ only in the day
 * count in their names, and a save operation. All four are POSTs with JSON request and response
 * formats. Each one names its target by resource, category and application name. No body style is
 * set, so the endpoint behavior's default applies.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;


namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    [ServiceContract]
    public interface IActionsIis
    {
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection IIS_CleanLog4Days(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection IIS_CleanLog7Days(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection IIS_CleanLog31Days(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Unlike the clean-up calls, this one also takes a data string carrying what is to be
        /// saved.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection IIS_Save(string resourceName, string categoryName, string applicationName, string data);
    }
}
