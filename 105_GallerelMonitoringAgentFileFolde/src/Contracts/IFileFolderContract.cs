/*
 * Declares the web service operations for file and folder monitoring: three HTTP GET operations
 * and one POST, each keyed by resource, category and application name and returning an
 * ApiCollection.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.FileFolder.Contracts;

/// <summary>
///     Service Contract For Service Broker messages.
/// </summary>
[ServiceContract]
public interface IFileFolderContract : IMonitorAgentService
{
    [OperationContract]
    [WebGet]
    ApiCollection Edit(string resourceName, string categoryName, string applicationName);

    [OperationContract]
    [WebGet]
    ApiCollection FileDownload(string resourceName, string categoryName, string applicationName, string identifier);

    [OperationContract]
    [WebGet]
    ApiCollection ListFiles(string resourceName, string categoryName, string applicationName, int page);

    /// <summary>
    /// WrappedRequest means the POST body holds all four parameters as named members of one wrapper
    /// object rather than as a single bare value.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ApiCollection Save(string resourceName, string categoryName, string applicationName, string data);
}
