using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.Mule.Contracts
{
    /// <summary>
    /// Interface for the Mule WCF Contract
    /// </summary>
    [ServiceContract]
    public interface IMuleContract : IMonitorAgentService
    {
        /// <summary>
        /// Starts a Mule application
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Application, EndPoint, Server or Connector</param> 
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns>Api Collection Json</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StartMuleApplication(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Stops a Mule application
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Application, EndPoint, Server or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns>Api Collection Json</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StopMuleApplication(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Connect Mule Endpoint
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ConnectMuleEndPoint(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Disconnect Mule Endpoint
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection DisconnectMuleEndPoint(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Start Mule Connector
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StartMuleConnector(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Stop Mule Connector
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StopMuleConnector(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Restart Mule Server
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection RestartMuleServer(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Clears all flow statistics
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ClearFlowStatistics(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Clears all flow statistics from application
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="flowName"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ClearFlowStatisticsFromApplication(string resourceName, string categoryName, string applicationName, string flowName);

        /// <summary>
        /// Returns the details of a Mule application. 
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Application, Server, EndPoint or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet]
        ApiCollection DetailsMuleApplications(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Returns the details of a Mule application. 
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Application, Server, EndPoint or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet]
        ApiCollection Details(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Stops a Hybrid Mule application or flow. 
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Flow, Server or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StopAction(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Starts a Hybrid Mule application or flow. 
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Flow, Server or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StartAction(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Returns the details of a Mule Hybrid server. 
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Flow, Server or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet]
        ApiCollection DetailsHybridMuleServer(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Stops a Hybrid Mule Server.
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Flow, Server or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StopHybridMuleServer(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Restarts a Hybrid Mule Server.
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Flow, Server or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection RestartHybridMuleServer(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Returns the details of a Mule Hybrid flow. 
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Flow, Application, Server or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet]
        ApiCollection DetailsHybridMuleFlow(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Starts a Hybrid Mule Flow.
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Flow, Application, Server or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StartHybridMuleFlow(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Stops a Mule Hybrid Flow. 
        /// </summary>
        /// <param name="resourceName">The name of the resource (if any; not used for Mule case)</param>
        /// <param name="categoryName">The category name; Flow, Application, Server or Connector</param>
        /// <param name="applicationName">The name of the Mule application</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StopHybridMuleFlow(string resourceName, string categoryName, string applicationName);
    }
}
