/*
 * Declares the web service operations of a monitoring agent on top of the shared monitor agent
 * contract. Each operation picks its target by resource, category and application name and returns
 * an ApiCollection. Operations that only read are bound to HTTP GET, with their parameters taken
 * from the query string. Operations that send or change data are bound to POST, with their
 * parameters wrapped in the request body.
 */
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.IBMMQ.Contracts
{
    [ServiceContract]
    public interface IIBMMQContract : IMonitorAgentService
    {
        /// <summary>
        /// The wrapped request style means the JSON body is one object whose members are named
        /// after the parameters, so data arrives as a string member next to the three names.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection DeleteMessages(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract]
        [WebGet]
        ApiCollection Details(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection DownloadMessages(string resourceName, string categoryName, string applicationName, string identifier);

        [OperationContract]
        [WebGet]
        ApiCollection Edit(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection ListMessages(string resourceName, string categoryName, string applicationName, string tab, int page);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection PostMessage(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Unlike the JSON POST operations, this one sets no request or response format, so the
        /// endpoint's default format applies.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Purge(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection SaveSpecificQueue(string resourceName, string categoryName, string applicationName, string data);
    }
}
