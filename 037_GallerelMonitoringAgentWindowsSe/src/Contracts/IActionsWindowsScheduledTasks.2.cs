/*
 * Defines the WCF web operations for a single Windows scheduled task. Each is addressed by the
 * resource, category and application name triple and returns an ApiCollection. Enable, disable,
 * run and clear are POSTs with wrapped request bodies, and the history view is a paged, filtered
 * GET. IActionsWindowsServer inherits this interface, so these operations are exposed through that
 * combined contract.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.WindowsServer.Models;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    /// <summary>
    /// Marks the interface as a WCF service contract, so each member tagged OperationContract
    /// becomes a callable endpoint operation.
    /// </summary>
    [ServiceContract]
    public interface IActionsWindowsScheduledTasks
    {
        #region Methods

        /// <summary>
        /// WrappedRequest makes WCF read the three names as named members of one wrapper object in
        /// the request body, not as a single bare value.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WindowsScheduledTask_Enable
            (string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Same wrapped POST shape as Enable; only the operation name differs.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WindowsScheduledTask_Disable
            (string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Same wrapped POST shape as Enable; it carries no parameters beyond the name triple.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WindowsScheduledTask_Run
            (string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Same wrapped POST shape as Enable, taking only the three names.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WindowsScheduledTask_Clear
            (string resourceName, string categoryName, string applicationName);


        /// <summary>
        /// Paged history listing whose filters match EventLog_List except that serverName is
        /// absent. Only page is typed as int; every other filter is passed as a query string.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection WindowsScheduledTask_ViewHistory(
            string resourceName, string categoryName, string applicationName,
            int page,
            string filterLogText,
            string filterProviderName,
            string eventId, string dateTimeFrom, string dateTimeTo,
            string levelInformation,
            string levelWarning, string levelError, string levelCritical);

        /// <summary>
        ///     Saves the specified Windowsscheduledtask's indicators (warning and errors).
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <param name="data">
        ///     <Uri>WindowsScheduledTask</Uri>
        /// </param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection WindowsScheduledTask_Save(string resourceName, string categoryName, string applicationName,
            string data);


        /// <summary>
        ///     Removes the specified Windowsscheduledtask.
        /// </summary>
        /// <param name="resourceName">The full resource name.</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name including version</param>
        /// <returns>
        ///     <Uri>ApiCollection</Uri>
        /// </returns>
        [OperationContract]
        [WebGet]
        ApiCollection WindowsScheduledTask_RemoveSpecific(
            string resourceName, string categoryName, string applicationName);

        #endregion
    }
}
