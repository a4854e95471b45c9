using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.LogFileEvents.Contracts
{
    /// <summary>
    /// Web service for the event details, clearing errors and listing or downloading log files.
    /// </summary>
    [ServiceContract]
    public interface ILogFileEventsContract : IMonitorAgentService
    {
        [OperationContract]
        [WebGet]
        ApiCollection ShowDetails(string resourceName, string categoryName, string applicationName, int page);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ClearErrors(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection ShowLogFiles(string resourceName, string categoryName, string applicationName, int page);

        [OperationContract]
        [WebGet]
        ApiCollection DownloadLogFile(string resourceName, string categoryName, string applicationName, string identifier);

        [OperationContract]
        [WebGet]
        ApiCollection DownloadAllLogFiles(string resourceName, string categoryName, string applicationName, string identifier);
    }
}
