using System.ServiceModel;
using System.ServiceModel.Web;
using Gallerel.Agent.Azure.WebJobs.Contracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Azure.Contracts
{
    /// <summary>
    /// IAzureContract.
    /// </summary>
    [ServiceContract]
    public interface IAzureContract : IActionsWebJobsContract, IMonitorAgentService
    {
        /// <summary>
        /// Get API Management Service API Details on Pagination.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/ApiManagement/APIDetailsOnPagination/Page/{page}/Apis")]
        ApiCollection APIManagementServiceAPIDetailsOnPagination(string resourceName, string categoryName, string applicationName, int page);


        /// <summary>
        /// Clear all failed Functions.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/ExecuteClearAllFailedFunctions", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ClearAllFailedFunctions(string resourceName, string categoryName, string applicationName, string data);


        /// <summary>
        /// Delete a specific ASB Message.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/ServiceBus/Delete", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection DeleteQueueMessage(string resourceName, string categoryName, string applicationName, string data);


        /// <summary>
        /// Download specific FunctionMessage.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="identifier"></param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureStorage/Download/Identifier/{identifier}")]
        ApiCollection Download(string resourceName, string categoryName, string applicationName, string identifier);

        /// <summary>
        /// Create a new Monitored Object
        /// </summary>
        /// <param name="resourceName">Instance Name of Agent</param>
        /// <param name="categoryName">AzureStorage | AzureServiceBus | AzureFunctionApp</param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Create")]
        ApiCollection Create(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Delete Monitored Object.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Delete", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Delete(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Delete A Storage Item (Queue, File or Blob).
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureStorage/DeleteStorageItem", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection DeleteStorageItem(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Delete Function key by Name.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureFunctionApp/DeleteFunctionKey", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection DeleteFunctionKey(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Display Details for a Monitored Object.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Details")]
        ApiCollection Details(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Disable Monitored Object.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Disable", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Disable(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Edit an existing Monitored Object.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>

        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Edit")]
        ApiCollection Edit(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Enable Monitored Object.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Enable", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Enable(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Execute selected Kusto query.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="queryName"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/{queryName}/Execute", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ExecuteKustoQuery(string resourceName, string categoryName, string applicationName, string queryName);

        /// <summary>
        /// Get new data from Azure OnSync.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureFunctionApp/FunctionHistoryOnSync", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection FunctionHistoryOnSync(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Get Log From Azure Monitor.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="operationId"></param>
        /// <param name="invocationId"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureFunctionApp/GetFunctionRunLog/operation_Id/{operationId}/invocation_Id/{invocationId}/Page/{page}")]
        ApiCollection GetFunctionRunLog(string resourceName, string categoryName, string applicationName, string operationId, string invocationId, int page);

        /// <summary>
        /// Get details for Partitions for Consumer Group.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="consumerGroupName"></param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureEventHub/Partitions/ConsumerGroup/{consumerGroupName}")]
        ApiCollection GetPartitionsRuntimeMetadata(string resourceName, string categoryName, string applicationName, string consumerGroupName);


        /// <summary>
        /// Get Detaild History for all faulted Messages / FunctionMessages in ASB/AFA.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="page"></param>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/History/Page/{page}")]
        ApiCollection History(string resourceName, string categoryName, string applicationName, int page);

        /// <summary>
        /// List all Dirs and Files from Storage Share (File).
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="page"></param>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureStorage/Files/Page/{page}")]
        ApiCollection ListFiles(string resourceName, string categoryName, string applicationName, int page);

        /// <summary>
        /// Manage Functionkeys in AzureFunctionApp.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureFunctionApp/ManageFunctionKeys")]
        ApiCollection ManageFunctionKeys(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Display Post Message page for EventHub.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureEventHub/PostMessage")]
        ApiCollection PostToEventHubPage(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Display Test Message page.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="page"></param>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Test/{page}")]
        ApiCollection TestApi(string resourceName, string categoryName, string applicationName, int page);

        /// <summary>
        /// Execute Test function of type HttpGetter.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Test/Invoke", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection TestApi_Invoke(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Renew Functionkey.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="KeyName"></param>
        /// <param name="keyValue"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureFunctionApp/RenewFunctionKey", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection RenewFunctionKey(string resourceName, string categoryName, string applicationName, string KeyName, string keyValue);

        /// <summary>
        /// Display test an Azure function with parameters.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureFunctionApp/Execute/Invoke")]
        ApiCollection TestFunction(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Invoke execution of selected Azure Function.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureFunctionApp/Execute/Invoke", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection TestFunction_Invoke(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// List all failed Functions.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="page"></param>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureFunctionApp/ListFailedFunctions/Page/{page}")]
        ApiCollection ListFailedFunctions(string resourceName, string categoryName, string applicationName, int page);

        /// <summary>
        /// Try to send a message to EventHub.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureEventHub/PostMessage", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection PostMessage(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Create or Edit a Function Monitored Object.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureFunctionApp/{eventName}", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection SaveSpecificFunction(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Create or Edit a WebJob Monitored Object.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureAppService/{eventName}", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection SaveSpecificWebJob(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Create or Edit ASBMetric ASBQueue.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/ServiceBus/{eventName}", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection SaveSpecificQueue(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Save.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Save", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Save(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Save a specific FileStorage(Share) File.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureStorage/SaveSpecificFile", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection SaveSpecificFile(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Save a specific FileStorage(Blob) File.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureStorage/SaveSpecificBlob", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection SaveSpecificBlob(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Send to Eventhub.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureEventHub/SendToEventHub", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SendToEventHub(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Start Monitored Object.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Start", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Start(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Stop Monitored Object.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Stop", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Stop(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Save Monitored ResourceGroups (Static or Dynamic).
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/SaveMonitoredResourceGroups", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveMonitoredResourceGroups(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Try to Save Application Insights Monitor configuration.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/SaveEvents/Save", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveApplicationInsightsConfiguration(string resourceName, string categoryName, string applicationName, string data);



        /// <summary>
        /// Create a Kusto script based on query-name and AI/LAW Workspaceid.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/SaveEvents/Query")]
        ApiCollection SelectAIQueryToExecute(string resourceName, string categoryName, string applicationName);


        /// <summary>
        /// Update AppService with latest data onSync.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureAppService/WebSiteDetailsOnSync", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WebSiteDetailsOnSync(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Save Logger configuration on API Management Service.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/ApiManagement/SaveLoggerConfig/Save", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveAPIManagementServiceLoggerConfiguration(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Try to Save Certificate Thresholds.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/Certificate/SaveThresholds/Save", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveCertificateThresholds(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Try to Save AD Thresholds.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AppRegistration/SaveThresholds/Save", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveAppRegistrationThresholds(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Try to Save KeyVault Thresholds.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/KeyVaultSecret/SaveThresholds/Save", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveKeyVaultThresholds(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Try to Save API Certificate Thresholds.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/ApiCertificate/SaveThresholds/Save", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveAPICertificateThresholds(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Try to Save Monitor configuration on API Management Service API.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/ApiManagement/ApiConfig/Save", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveAPIManagementServiceAPI(string resourceName, string categoryName, string applicationName, string data);

        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="apiName"></param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/ApiManagement/DeleteSpecificAPI/Api/{apiName}")]
        ApiCollection DeleteSpecificAPI(string resourceName, string categoryName, string applicationName, string apiName);

        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureDataFactory/OnSync", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection DataFactory_Pipeline_HistoryOnSync(string resourceName, string categoryName, string applicationName, string data = null);


        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureDataFactory/{eventName}", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection SaveSpecificDataFactoryPipeline(string resourceName, string categoryName, string applicationName, string data);

        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureDataFactory/IgnorePreviousFailedRuns", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection DataFactory_Pipeline_IgnorePreviousFailedRuns(string resourceName, string categoryName, string applicationName, string data);

        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Azure/{resourceName}/{categoryName}/{applicationName}/AzureDataFactory/Rerun", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection DataFactory_Pipeline_Rerun(string resourceName, string categoryName, string applicationName, string data);

    }
}
