/*
 * Windows service actions. GET calls read details, performance counters and the list. POST calls
 * start, stop and restart a service, change its startup type and run a modal action. Each call
 * names its target by resource, category and application name.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    [ServiceContract]
    public interface IActionsWindowsServices
    {
        /// <summary>
        /// The body is wrapped, so startupType travels as a named JSON member beside the three
        /// names. Its number is not checked against any range at this level.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WindowsService_UpdateStartupType(string resourceName, string categoryName, string applicationName, int startupType);

        [OperationContract]
        [WebGet]
        ApiCollection WindowsService_Details(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection PerformanceCounters(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// List, Start, Stop and Restart carry no prefix, so these names are taken for the whole
        /// combined server contract.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection List(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Start(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Stop(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Restart(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// ModalAction is the only call in this contract that takes a data string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection ModalAction(string resourceName, string categoryName, string applicationName, string data);
    }
}
