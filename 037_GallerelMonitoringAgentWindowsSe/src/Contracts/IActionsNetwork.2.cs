using System.ServiceModel;
using System.ServiceModel.Web;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.WindowsServer.Models;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    /// <summary>
    /// Network details and network threshold saving.
    /// </summary>
    [ServiceContract]
    public interface IActionsNetwork
    {
        /// <summary>
        /// Query string binding: resourceName, categoryName and applicationName must be sent as
        /// query parameters with these exact names.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection Network_Details(
            string resourceName, string categoryName, string applicationName
        );

        /// <summary>
        ///     Save changes
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <param name="data">
        ///     <Uri>ThresholdNetwork</Uri>
        /// </param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveNetworkThresholds(string resourceName, string categoryName, string applicationName, string data);
    }
}
