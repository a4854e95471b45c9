using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent
{
    [ServiceContract]
    public interface IMetrics
    {
        [OperationContract]
        [WebGet]
        ApiCollection Metrics(string filter = "");

        [OperationContract]
        [WebGet]
        ApiCollection Metrics_Graph(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// The body is the graph action JSON sent as one JSON string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST")]
        ApiCollection Graph(string graphActionJson);
    }
}
