namespace Gallerel.Agent.Azure.Services;


/// <summary>
/// Service for generating Azure Portal links.
/// </summary>
public class AzurePortalLinkService : IAzurePortalLinkService
{
    /// <summary>
    /// Only the resource links use this base. The pipeline link and the app registration link write
    /// their own host strings, so changing this constant does not move them.
    /// </summary>
    private const string AzurePortalBaseUrl = "https://portal.azure.com";

    /// <summary>
    /// Generates an Azure Portal URL for an ARM resource.
    /// </summary>
    public string GetResourcePortalUrl(string resourceId)
    {
        if (string.IsNullOrWhiteSpace(resourceId))
        {
            return null;
        }

        // Azure Portal uses the resource ID in the URL hash fragment
        return $"{AzurePortalBaseUrl}/#@/resource{resourceId}";
    }

    /// <summary>
    /// Generates a direct link to Azure Subscription in the Portal.
    /// </summary>
    /// <remarks>
    /// URL structure: portal.azure.com/#@/resource/subscriptions/{subscriptionId}/overview
    /// </remarks>
    public string GetSubscriptionPortalUrl(string subscriptionId)
    {
        // Every builder below uses the same guard. If any required part is null, empty or
        // whitespace, the result is null, never a partial URL.
        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/overview";
    }

    /// <summary>
    /// Generates a direct link to Resource Group in the Portal.
    /// </summary>
    /// <remarks>
    /// URL structure: portal.azure.com/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/overview
    /// </remarks>
    public string GetResourceGroupPortalUrl(string subscriptionId, string resourceGroupName)
    {
        // Both the subscription and the group name are required. If either is blank, no link is
        // returned.
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/overview";
    }

    /// <summary>
    /// Generates a direct link to Azure Function App in the Portal.
    /// </summary>
    /// <remarks>
    /// URL structure: portal.azure.com/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{functionAppName}/overview
    /// </remarks>
    public string GetFunctionAppPortalUrl(string subscriptionId, string resourceGroupName, string functionAppName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(functionAppName))
        {
            return null;
        }

        // Function apps share the Microsoft.Web/sites path with web apps. The same site name
        // therefore gives the same link as GetWebAppPortalUrl.
        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{functionAppName}/overview";
    }

    /// <summary>
    /// Generates a direct link to Azure Function within a Function App in the Portal.
    /// </summary>
    /// <remarks>
    /// URL structure: portal.azure.com/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{functionAppName}/functions/{functionName}
    /// </remarks>
    public string GetFunctionPortalUrl(string subscriptionId, string resourceGroupName, string functionAppName, string functionName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) ||
            string.IsNullOrWhiteSpace(functionAppName) || string.IsNullOrWhiteSpace(functionName))
        {
            return null;
        }

        // This path has no trailing /overview; the functions/{functionName} segment ends it.
        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{functionAppName}/functions/{functionName}";
    }

    /// <summary>
    /// Generates a direct link to Azure Data Factory in the Portal.
    /// </summary>
    /// <remarks>
    /// URL structure: portal.azure.com/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{dataFactoryName}/overview
    /// </remarks>
    public string GetDataFactoryPortalUrl(string subscriptionId, string resourceGroupName, string dataFactoryName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(dataFactoryName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{dataFactoryName}/overview";
    }

    /// <summary>
    /// Generates a direct link to Azure Data Factory pipeline in the ADF authoring portal.
    /// </summary>
    /// <remarks>
    /// URL structure: adf.azure.com/en/authoring/pipeline/{pipelineName}?factory=/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{dataFactoryName}
    /// </remarks>
    public string GetPipelinePortalUrl(string subscriptionId, string resourceGroupName, string dataFactoryName, string pipelineName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) ||
            string.IsNullOrWhiteSpace(dataFactoryName) || string.IsNullOrWhiteSpace(pipelineName))
        {
            return null;
        }

        return $"https://adf.azure.com/en/authoring/pipeline/{pipelineName}?factory=/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{dataFactoryName}";
    }

    /// <summary>
    /// Generates a direct link to Azure Storage Account in the Portal.
    /// </summary>
    public string GetStorageAccountPortalUrl(string subscriptionId, string resourceGroupName, string storageAccountName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(storageAccountName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Storage/storageAccounts/{storageAccountName}/overview";
    }

    /// <summary>
    /// Generates a direct link to Storage Queue in the Portal.
    /// </summary>
    public string GetStorageQueuePortalUrl(string subscriptionId, string resourceGroupName, string storageAccountName, string queueName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) ||
            string.IsNullOrWhiteSpace(storageAccountName) || string.IsNullOrWhiteSpace(queueName))
        {
            return null;
        }

        // Queues are reached through the fixed "queueServices/default" segment. The blob and file
        // share links below use "blobServices/default" and "fileServices/default" in the same way.
        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Storage/storageAccounts/{storageAccountName}/queueServices/default/queues/{queueName}";
    }

    /// <summary>
    /// Generates a direct link to Blob Container in the Portal.
    /// </summary>
    public string GetBlobContainerPortalUrl(string subscriptionId, string resourceGroupName, string storageAccountName, string containerName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) ||
            string.IsNullOrWhiteSpace(storageAccountName) || string.IsNullOrWhiteSpace(containerName))
        {
            return null;
        }

        // The container segment ends the path, with no /overview.
        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Storage/storageAccounts/{storageAccountName}/blobServices/default/containers/{containerName}";
    }

    /// <summary>
    /// Generates a direct link to File Share in the Portal.
    /// </summary>
    public string GetFileSharePortalUrl(string subscriptionId, string resourceGroupName, string storageAccountName, string fileShareName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) ||
            string.IsNullOrWhiteSpace(storageAccountName) || string.IsNullOrWhiteSpace(fileShareName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Storage/storageAccounts/{storageAccountName}/fileServices/default/shares/{fileShareName}";
    }

    /// <summary>
    /// Generates a direct link to Key Vault in the Portal.
    /// </summary>
    public string GetKeyVaultPortalUrl(string subscriptionId, string resourceGroupName, string keyVaultName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(keyVaultName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.KeyVault/vaults/{keyVaultName}/overview";
    }

    /// <summary>
    /// Generates a direct link to Key Vault Certificate in the Portal.
    /// </summary>
    public string GetKeyVaultCertificatePortalUrl(string subscriptionId, string resourceGroupName, string keyVaultName, string certificateName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) ||
            string.IsNullOrWhiteSpace(keyVaultName) || string.IsNullOrWhiteSpace(certificateName))
        {
            return null;
        }

        // Certificates hang directly under the vault path, and the link ends at the certificate
        // name.
        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.KeyVault/vaults/{keyVaultName}/certificates/{certificateName}";
    }

    /// <summary>
    /// Generates a direct link to Event Hub Namespace in the Portal.
    /// </summary>
    public string GetEventHubNamespacePortalUrl(string subscriptionId, string resourceGroupName, string namespaceName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(namespaceName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.EventHub/namespaces/{namespaceName}/overview";
    }

    /// <summary>
    /// Generates a direct link to Event Hub in the Portal.
    /// </summary>
    public string GetEventHubPortalUrl(string subscriptionId, string resourceGroupName, string namespaceName, string eventHubName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) ||
            string.IsNullOrWhiteSpace(namespaceName) || string.IsNullOrWhiteSpace(eventHubName))
        {
            return null;
        }

        // The event hub segment ends the path, with no /overview.
        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.EventHub/namespaces/{namespaceName}/eventhubs/{eventHubName}";
    }

    /// <summary>
    /// Generates a direct link to Event Grid Topic in the Portal.
    /// </summary>
    public string GetEventGridTopicPortalUrl(string subscriptionId, string resourceGroupName, string topicName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(topicName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.EventGrid/topics/{topicName}/overview";
    }

    /// <summary>
    /// Generates a direct link to Event Grid Subscription in the Portal.
    /// </summary>
    public string GetEventGridSubscriptionPortalUrl(string subscriptionId, string resourceGroupName, string topicName, string eventSubscriptionName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) ||
            string.IsNullOrWhiteSpace(topicName) || string.IsNullOrWhiteSpace(eventSubscriptionName))
        {
            return null;
        }

        // Event subscriptions are built under a topic, so the topic name is required here as well.
        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.EventGrid/topics/{topicName}/eventSubscriptions/{eventSubscriptionName}";
    }

    /// <summary>
    /// Generates a direct link to Azure API Management in the Portal.
    /// </summary>
    public string GetApiManagementPortalUrl(string subscriptionId, string resourceGroupName, string serviceName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(serviceName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/overview";
    }

    /// <summary>
    /// Generates a direct link to API Management API in the Portal.
    /// </summary>
    public string GetApiManagementApiPortalUrl(string subscriptionId, string resourceGroupName, string serviceName, string apiId)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) ||
            string.IsNullOrWhiteSpace(serviceName) || string.IsNullOrWhiteSpace(apiId))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}";
    }

    /// <summary>
    /// Generates a direct link to Azure App Service (Web App) in the Portal.
    /// </summary>
    public string GetWebAppPortalUrl(string subscriptionId, string resourceGroupName, string webAppName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(webAppName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webAppName}/overview";
    }

    /// <summary>
    /// Generates a direct link to WebJob within an App Service in the Portal.
    /// </summary>
    public string GetWebJobPortalUrl(string subscriptionId, string resourceGroupName, string webAppName, string webJobName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) ||
            string.IsNullOrWhiteSpace(webAppName) || string.IsNullOrWhiteSpace(webJobName))
        {
            return null;
        }

        // The link ends at the site's WebJobs list rather than at a single job.
        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webAppName}/webjobs";
    }

    /// <summary>
    /// Generates a direct link to Container App in the Portal.
    /// </summary>
    public string GetContainerAppPortalUrl(string subscriptionId, string resourceGroupName, string containerAppName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(containerAppName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/containerApps/{containerAppName}/overview";
    }

    /// <summary>
    /// Generates a direct link to Container App Environment in the Portal.
    /// </summary>
    public string GetContainerAppEnvironmentPortalUrl(string subscriptionId, string resourceGroupName, string environmentName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(environmentName))
        {
            return null;
        }

        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/managedEnvironments/{environmentName}/overview";
    }

    /// <summary>
    /// Generates a direct link to Application Insights in the Portal.
    /// </summary>
    public string GetApplicationInsightsPortalUrl(string subscriptionId, string resourceGroupName, string appInsightsName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(appInsightsName))
        {
            return null;
        }

        // The provider segment is written in lower case as "microsoft.insights", unlike the other
        // providers in this class.
        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/microsoft.insights/components/{appInsightsName}/overview";
    }

    /// <summary>
    /// Generates a direct link to Service Principal (App Registration) in the Portal.
    /// </summary>
    /// <remarks>
    /// Note: This requires the tenant ID and app (client) ID.
    /// URL structure: https://portal.azure.com/#view/Microsoft_AAD_RegisteredApps/ApplicationMenuBlade/~/Overview/appId/{appId}
    /// </remarks>
    public string GetAppRegistrationPortalUrl(string tenantId, string appId)
    {
        // Both IDs must be non-blank for a link to be returned.
        if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(appId))
        {
            return null;
        }

        return $"https://portal.azure.com/#view/Microsoft_AAD_RegisteredApps/ApplicationMenuBlade/~/Overview/appId/{appId}";
    }

    /// <summary>
    /// Generates a direct link to Service Bus Namespace in the Portal.
    /// </summary>
    public string GetServiceBusNamespacePortalUrl(string subscriptionId, string resourceGroupName, string namespaceName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(namespaceName))
        {
            return null;
        }

        // This follows the same namespace pattern as the Event Hub namespace link, with
        // Microsoft.ServiceBus as the provider.
        return $"{AzurePortalBaseUrl}/#@/resource/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{namespaceName}/overview";
    }
}
