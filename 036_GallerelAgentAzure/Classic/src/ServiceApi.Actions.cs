using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The action routes of IAzureContract and IActionsWebJobsContract.
    /// </summary>
    public partial class ServiceApi
    {
        public ApiCollection APIManagementServiceAPIDetailsOnPagination(string resourceName, string categoryName, string applicationName, int page)
        {
            return Response_NotImplemented();
        }

        public ApiCollection ClearAllFailedFunctions(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection DeleteQueueMessage(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection Download(string resourceName, string categoryName, string applicationName, string identifier)
        {
            return Response_NotImplemented();
        }

        public ApiCollection Create(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection Delete(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection DeleteStorageItem(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection DeleteFunctionKey(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection Disable(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection Edit(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection Enable(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection ExecuteKustoQuery(string resourceName, string categoryName, string applicationName, string queryName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection FunctionHistoryOnSync(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection GetFunctionRunLog(string resourceName, string categoryName, string applicationName, string operationId, string invocationId, int page)
        {
            return Response_NotImplemented();
        }

        public ApiCollection GetPartitionsRuntimeMetadata(string resourceName, string categoryName, string applicationName, string consumerGroupName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection History(string resourceName, string categoryName, string applicationName, int page)
        {
            return Response_NotImplemented();
        }

        public ApiCollection ListFiles(string resourceName, string categoryName, string applicationName, int page)
        {
            return Response_NotImplemented();
        }

        public ApiCollection ManageFunctionKeys(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection PostToEventHubPage(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection TestApi(string resourceName, string categoryName, string applicationName, int page)
        {
            return Response_NotImplemented();
        }

        public ApiCollection TestApi_Invoke(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection RenewFunctionKey(string resourceName, string categoryName, string applicationName, string KeyName, string keyValue)
        {
            return Response_NotImplemented();
        }

        public ApiCollection TestFunction(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection TestFunction_Invoke(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection ListFailedFunctions(string resourceName, string categoryName, string applicationName, int page)
        {
            return Response_NotImplemented();
        }

        public ApiCollection PostMessage(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveSpecificFunction(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveSpecificWebJob(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveSpecificQueue(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection Save(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveSpecificFile(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveSpecificBlob(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SendToEventHub(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection Start(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection Stop(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveMonitoredResourceGroups(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveApplicationInsightsConfiguration(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SelectAIQueryToExecute(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection WebSiteDetailsOnSync(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveAPIManagementServiceLoggerConfiguration(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveCertificateThresholds(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveAppRegistrationThresholds(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveKeyVaultThresholds(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveAPICertificateThresholds(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveAPIManagementServiceAPI(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection DeleteSpecificAPI(string resourceName, string categoryName, string applicationName, string apiName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection DataFactory_Pipeline_HistoryOnSync(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection SaveSpecificDataFactoryPipeline(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection DataFactory_Pipeline_IgnorePreviousFailedRuns(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection DataFactory_Pipeline_Rerun(string resourceName, string categoryName, string applicationName, string data)
        {
            return Response_NotImplemented();
        }

        public ApiCollection StartWebJob(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection StopWebJob(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection RunWebJob(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }

        public ApiCollection DownloadWebJobOutput(string resourceName, string categoryName, string applicationName, string identifier)
        {
            return Response_NotImplemented();
        }

        public ApiCollection DownloadAllWebJobOutput(string resourceName, string categoryName, string applicationName)
        {
            return Response_NotImplemented();
        }
    }
}
