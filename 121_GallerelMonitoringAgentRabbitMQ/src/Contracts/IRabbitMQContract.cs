/*
 * WCF service contract for the RabbitMQ monitoring agent. It extends IMonitorAgentService and
 * exposes two GET operations, Edit and Details, plus three JSON POST operations that save queue,
 * disk and memory thresholds. Every operation takes the same resource, category and application
 * names and returns an ApiCollection.
 */
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.RabbitMQ.Contracts;

[ServiceContract]
public interface IRabbitMQContract : IMonitorAgentService
{
    /// <summary>
    /// With WebGet and no UriTemplate, the three name parameters are read from the query string.
    /// </summary>
    [OperationContract]
    [WebGet]
    ApiCollection Edit(string resourceName, string categoryName, string applicationName);

    /// <summary>
    /// WrappedRequest expects a JSON object whose properties match the parameter names, such as
    /// {"resourceName":"r","data":"..."}. The thresholds arrive as the raw string in data.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ApiCollection SaveQueueThresholds(string resourceName, string categoryName, string applicationName, string data);

    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ApiCollection SaveDiskThresholds(string resourceName, string categoryName, string applicationName, string data);

    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ApiCollection SaveMemoryThresholds(string resourceName, string categoryName, string applicationName, string data);

    [OperationContract]
    [WebGet]
    ApiCollection Details(string resourceName, string categoryName, string applicationName);
}
