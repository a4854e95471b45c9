using System.ServiceModel;
using System.ServiceModel.Web;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.WindowsServer.Models;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    /// <summary>
    /// Operations on Windows services: listing, details, start, stop, restart and startup type
    /// changes.
    /// </summary>
    [ServiceContract]
    public interface IActionsWindowsServices
    {
        #region Methods

        /// <summary>
        ///     Update Windows Service's Startup Type
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <param name="startupType">The type of startup.</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WindowsService_UpdateStartupType(
            string resourceName, string categoryName, string applicationName, int startupType);

        /// <summary>
        ///     Gets the details about the specified Windows service.
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebGet]
        ApiCollection WindowsService_Details(string resourceName, string categoryName, string applicationName);

        /// <summary>
        ///     Gets PerformanceCounters.
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebGet]
        ApiCollection PerformanceCounters(string resourceName, string categoryName, string applicationName);

        /// <summary>
        ///     Lists Windows services with some extended properties as Logon As and StartupType
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet]
        ApiCollection List(string resourceName, string categoryName, string applicationName);

        /// <summary>
        ///     Start
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Start(string resourceName, string categoryName, string applicationName);

        /// <summary>
        ///     Stop
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Stop(string resourceName, string categoryName, string applicationName);

        /// <summary>
        ///     Restart
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Restart(string resourceName, string categoryName, string applicationName);


        /// <summary>
        ///     Execute action from Modal (Execute PowerShell, IIS recycle, IIS stop and IIS start).
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <param name="data">The body message describing the actionscript.</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection ModalAction(
            string resourceName, string categoryName, string applicationName, string data);

        #endregion
    }
}
