/*
 * Declares a WCF service contract that adds five HTTP operations, each returning an ApiCollection,
 * to four inherited contracts. Each operation finds its target by resourceName, categoryName and
 * applicationName. Metrics_Chart, CertificateInformation, Edit and Details are GET calls, so their
 * arguments travel in the query string. Save is a POST, and because the request is wrapped its
 * JSON body must be one object whose named members carry those three names and the data string.
 */
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.WebServices.Contracts
{
    [ServiceContract]
    public interface IWebServicesContract : IMonitorAgentService_Metrics, IBaseContract, IMonitorAgentService, IMetrics
    {
        #region Data exchange

        [OperationContract]
        [WebGet]
        ApiCollection Metrics_Chart(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection CertificateInformation(string resourceName, string categoryName, string applicationName);

        #endregion

        #region MasterConfigurationSettings

        [OperationContract]
        [WebGet]
        ApiCollection Edit(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection Details(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Save(string resourceName, string categoryName, string applicationName, string data);

        #endregion
    }
}
