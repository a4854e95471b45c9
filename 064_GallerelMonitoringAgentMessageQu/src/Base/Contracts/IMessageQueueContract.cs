namespace Gallerel.MonitoringAgent.MessageQueue.Base.Contracts
{
    using Gallerel.Libraries.Contracts.ServiceContracts;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    /// <summary>
    /// MessageQueueContract.
    /// </summary>
    [ServiceContract]
    public interface IMessageQueueContract : IMonitorAgentService, IBaseContract
    {
        /// <summary>
        /// Disable resource monitoring.
        /// </summary>
        /// <param name="resourceName">Service Bus Queue Name.</param>
        /// <param name="categoryName">Category Name.</param>
        /// <param name="applicationName">Application Name.</param>
        /// <returns>ApiCollection.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest
        )]
        ApiCollection Disable(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Details the specified resource name.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>ApiCollection.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection Details(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Deletes the message.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <returns>A ApiCollection.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json
        )]
        ApiCollection DeleteMessage(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Downloads the message.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>A ApiCollection.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection DownloadMessage(string resourceName, string categoryName, string applicationName, string identifier);

        /// <summary>
        /// Downloads the messages in Json format.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>A ApiCollection.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection DownloadMessages(string resourceName, string categoryName, string applicationName, string identifier);

        /// <summary>
        /// Enable resource monitoring.
        /// </summary>
        /// <param name="resourceName">Name of resource.</param>
        /// <param name="categoryName">Category Name.</param>
        /// <param name="applicationName">Application Name.</param>
        /// <returns>ApiCollection.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest
        )]
        ApiCollection Enable(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Deletes the messages.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <param name="tab">Name of tab.</param>
        /// <returns>A ApiCollection.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json
        )]
        ApiCollection DeleteMessages(string resourceName, string categoryName, string applicationName, string data, string tab = null);

        /// <summary>
        /// Edit configuration of the resource to be monitored.
        /// </summary>
        /// <param name="resourceName">Resource Name.</param>
        /// <param name="categoryName">Name of Category.</param>
        /// <param name="applicationName">Name of Application.</param>
        /// <returns>ApiCollection.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection Edit(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Lists the messages.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="tab">The tab.</param>
        /// <param name="page">The page.</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="reload">if set to <c>true</c> [reload].</param>
        /// <param name="startPeekFrom">The start peek from.</param>
        /// <returns>A ApiCollection.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection ListMessages(string resourceName, string categoryName, string applicationName, string tab, int page, int numberOfItems, bool reload, long startPeekFrom);

        /// <summary>
        /// Lists the messages in DLQ.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>ApiCollection.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection ListMessagesDeadLetter(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Lists the messages in Scheduled.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>ApiCollection.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection ListMessagesScheduled(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Purge all messages on the resource.
        /// </summary>
        /// <param name="resourceName">Resource Name.</param>
        /// <param name="categoryName">Name of Category.</param>
        /// <param name="applicationName">Name of Application.</param>
        /// <param name="isModal">True if Modal.</param>
        /// <returns>ApiCollection.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest
        )]
        ApiCollection Purge(string resourceName, string categoryName, string applicationName, bool isModal);

        /// <summary>
        /// Purge all dead letter messages on the resource.
        /// </summary>
        /// <param name="resourceName">Resource Name.</param>
        /// <param name="categoryName">Name of Category.</param>
        /// <param name="applicationName">Name of Application.</param>
        /// <param name="isModal">True if Modal.</param>
        /// <returns>ApiCollection.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest
        )]
        ApiCollection PurgeDeadLetter(string resourceName, string categoryName, string applicationName, bool isModal);

        /// <summary>
        /// Posts the message.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <returns>A ApiCollection.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json
        )]
        ApiCollection PostMessage(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Gets a message to be repaired.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="identifier">Message Identifier.</param>
        /// <returns>A ApiCollection.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection RepairMessage(string resourceName, string categoryName, string applicationName, string identifier);

        /// <summary>
        /// Resubmits the specified messages.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <returns>A ApiCollection.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json
        )]
        ApiCollection Resubmit(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Resubmit all DLQ messages.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>A ApiCollection.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection ResubmitAllDeadLetterMessages(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Save configuration.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <returns>ApiCollection.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json
        )]
        ApiCollection
            Save(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Saves the monitored resource groups.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <returns>An <c>ApiCollection</c>.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json
        )]
        ApiCollection
            SaveMonitoredResourceGroups(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Saves the specified resource name.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The data.</param>
        /// <returns>An <c>ApiCollection</c>.</returns>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json
        )]
        ApiCollection
            SaveSpecific(string resourceName, string categoryName, string applicationName, string data);
    }
}
