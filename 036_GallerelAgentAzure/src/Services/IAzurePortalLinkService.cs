namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for generating Azure Portal links for various resources.
/// </summary>
public interface IAzurePortalLinkService
{
    /// <summary>
    /// Gets a portal URL for any Azure resource by its resource ID.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <returns>The Azure Portal URL for the resource.</returns>
    string GetResourcePortalUrl(string resourceId);

    /// <summary>
    /// Gets a portal URL for an Azure subscription.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <returns>The Azure Portal URL for the subscription.</returns>
    string GetSubscriptionPortalUrl(string subscriptionId);

    /// <summary>
    /// Gets a portal URL for a Resource Group.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <returns>The Azure Portal URL for the resource group.</returns>
    string GetResourceGroupPortalUrl(string subscriptionId, string resourceGroupName);

    /// <summary>
    /// Gets a portal URL for a Function App.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="functionAppName">The function app name.</param>
    /// <returns>The Azure Portal URL for the function app.</returns>
    string GetFunctionAppPortalUrl(string subscriptionId, string resourceGroupName, string functionAppName);

    /// <summary>
    /// Gets a portal URL for a Function.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="functionAppName">The function app name.</param>
    /// <param name="functionName">The function name.</param>
    /// <returns>The Azure Portal URL for the function.</returns>
    string GetFunctionPortalUrl(string subscriptionId, string resourceGroupName, string functionAppName, string functionName);

    /// <summary>
    /// Gets a portal URL for a Data Factory.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="dataFactoryName">The data factory name.</param>
    /// <returns>The Azure Portal URL for the data factory.</returns>
    string GetDataFactoryPortalUrl(string subscriptionId, string resourceGroupName, string dataFactoryName);

    /// <summary>
    /// Gets a portal URL for a Data Factory Pipeline.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="dataFactoryName">The data factory name.</param>
    /// <param name="pipelineName">The pipeline name.</param>
    /// <returns>The Azure Portal URL for the pipeline.</returns>
    string GetPipelinePortalUrl(string subscriptionId, string resourceGroupName, string dataFactoryName, string pipelineName);

    /// <summary>
    /// Gets a portal URL for a Storage Account.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="storageAccountName">The storage account name.</param>
    /// <returns>The Azure Portal URL for the storage account.</returns>
    string GetStorageAccountPortalUrl(string subscriptionId, string resourceGroupName, string storageAccountName);

    /// <summary>
    /// Gets a portal URL for a Storage Account Queue.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="storageAccountName">The storage account name.</param>
    /// <param name="queueName">The queue name.</param>
    /// <returns>The Azure Portal URL for the storage queue.</returns>
    string GetStorageQueuePortalUrl(string subscriptionId, string resourceGroupName, string storageAccountName, string queueName);

    /// <summary>
    /// Gets a portal URL for a Storage Account Blob Container.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="storageAccountName">The storage account name.</param>
    /// <param name="containerName">The blob container name.</param>
    /// <returns>The Azure Portal URL for the blob container.</returns>
    string GetBlobContainerPortalUrl(string subscriptionId, string resourceGroupName, string storageAccountName, string containerName);

    /// <summary>
    /// Gets a portal URL for a Storage Account File Share.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="storageAccountName">The storage account name.</param>
    /// <param name="fileShareName">The file share name.</param>
    /// <returns>The Azure Portal URL for the file share.</returns>
    string GetFileSharePortalUrl(string subscriptionId, string resourceGroupName, string storageAccountName, string fileShareName);

    /// <summary>
    /// Gets a portal URL for a Key Vault.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="keyVaultName">The key vault name.</param>
    /// <returns>The Azure Portal URL for the key vault.</returns>
    string GetKeyVaultPortalUrl(string subscriptionId, string resourceGroupName, string keyVaultName);

    /// <summary>
    /// Gets a portal URL for a Key Vault Certificate.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="keyVaultName">The key vault name.</param>
    /// <param name="certificateName">The certificate name.</param>
    /// <returns>The Azure Portal URL for the certificate.</returns>
    string GetKeyVaultCertificatePortalUrl(string subscriptionId, string resourceGroupName, string keyVaultName, string certificateName);

    /// <summary>
    /// Gets a portal URL for an Event Hub Namespace.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="namespaceName">The event hub namespace name.</param>
    /// <returns>The Azure Portal URL for the event hub namespace.</returns>
    string GetEventHubNamespacePortalUrl(string subscriptionId, string resourceGroupName, string namespaceName);

    /// <summary>
    /// Gets a portal URL for an Event Hub.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="namespaceName">The event hub namespace name.</param>
    /// <param name="eventHubName">The event hub name.</param>
    /// <returns>The Azure Portal URL for the event hub.</returns>
    string GetEventHubPortalUrl(string subscriptionId, string resourceGroupName, string namespaceName, string eventHubName);

    /// <summary>
    /// Gets a portal URL for an Event Grid Topic.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="topicName">The event grid topic name.</param>
    /// <returns>The Azure Portal URL for the event grid topic.</returns>
    string GetEventGridTopicPortalUrl(string subscriptionId, string resourceGroupName, string topicName);

    /// <summary>
    /// Gets a portal URL for an Event Grid Topic Subscription.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="topicName">The event grid topic name.</param>
    /// <param name="eventSubscriptionName">The event subscription name.</param>
    /// <returns>The Azure Portal URL for the event grid topic subscription.</returns>
    string GetEventGridSubscriptionPortalUrl(string subscriptionId, string resourceGroupName, string topicName, string eventSubscriptionName);

    /// <summary>
    /// Gets a portal URL for an API Management Service.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="serviceName">The API management service name.</param>
    /// <returns>The Azure Portal URL for the API management service.</returns>
    string GetApiManagementPortalUrl(string subscriptionId, string resourceGroupName, string serviceName);

    /// <summary>
    /// Gets a portal URL for an API Management API.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="serviceName">The API management service name.</param>
    /// <param name="apiId">The API ID.</param>
    /// <returns>The Azure Portal URL for the API.</returns>
    string GetApiManagementApiPortalUrl(string subscriptionId, string resourceGroupName, string serviceName, string apiId);

    /// <summary>
    /// Gets a portal URL for a Web App.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="webAppName">The web app name.</param>
    /// <returns>The Azure Portal URL for the web app.</returns>
    string GetWebAppPortalUrl(string subscriptionId, string resourceGroupName, string webAppName);

    /// <summary>
    /// Gets a portal URL for a Web Job.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="webAppName">The web app name (parent of the Web Job).</param>
    /// <param name="webJobName">The web job name.</param>
    /// <returns>The Azure Portal URL for the web job.</returns>
    string GetWebJobPortalUrl(string subscriptionId, string resourceGroupName, string webAppName, string webJobName);

    /// <summary>
    /// Gets a portal URL for a Container App.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="containerAppName">The container app name.</param>
    /// <returns>The Azure Portal URL for the container app.</returns>
    string GetContainerAppPortalUrl(string subscriptionId, string resourceGroupName, string containerAppName);

    /// <summary>
    /// Gets a portal URL for a Container App Environment.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="environmentName">The environment name.</param>
    /// <returns>The Azure Portal URL for the container app environment.</returns>
    string GetContainerAppEnvironmentPortalUrl(string subscriptionId, string resourceGroupName, string environmentName);

    /// <summary>
    /// Gets a portal URL for an Application Insights Component.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="appInsightsName">The application insights name.</param>
    /// <returns>The Azure Portal URL for the application insights component.</returns>
    string GetApplicationInsightsPortalUrl(string subscriptionId, string resourceGroupName, string appInsightsName);

    /// <summary>
    /// Gets a portal URL for an App Registration.
    /// </summary>
    /// <param name="tenantId">The tenant ID.</param>
    /// <param name="appId">The app registration ID.</param>
    /// <returns>The Azure Portal URL for the app registration.</returns>
    string GetAppRegistrationPortalUrl(string tenantId, string appId);

    /// <summary>
    /// Gets a portal URL for a Service Bus Namespace (Azure Service Bus messaging).
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="namespaceName">The Service Bus namespace name.</param>
    /// <returns>The Azure Portal URL for the Service Bus namespace.</returns>
    string GetServiceBusNamespacePortalUrl(string subscriptionId, string resourceGroupName, string namespaceName);
}
