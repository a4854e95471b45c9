using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Flurl;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Azure.Core;
using Azure.ResourceManager;
using Azure.ResourceManager.AppContainers;
using Azure.ResourceManager.CosmosDB;
using Azure.ResourceManager.CosmosDB.Models;
using Azure.ResourceManager.KeyVault;
using System.Threading.Tasks;
using Azure.ResourceManager.Resources;
using Azure.ResourceManager.Storage;
using Azure.ResourceManager.AppService;
using Azure.ResourceManager.Storage.Models;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Controllers;


namespace Gallerel.SourceGenerators.ActionControllerBase;

public abstract partial class ActionsControllerGenerated : ActionsControllerBase
{
    /// <summary>
    /// Name of the settings file, assigned in the constructor. It is protected so derived
    /// controllers can read or replace it.
    /// </summary>
    protected string _settingsFile;


    #region Abstract Method Templates - Details

    /// <summary>
    /// Get AIDiagnosticsDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get APIManagementServiceAPIDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAPIManagementServiceAPIDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get APIManagementServiceCertificateDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAPIManagementServiceCertificateDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get APIManagementServiceLoggerDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAPIManagementServiceLoggerDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get APIManagementServiceDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAPIManagementServiceDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get AppRegistrationDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAppRegistrationDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get ApplicationInsightsDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetApplicationInsightsDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get AzureSubscriptionDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAzureSubscriptionDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get CertificateDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCertificateDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get ContainerAppEnvironmentDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetContainerAppEnvironmentDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get ContainerAppDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetContainerAppDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get CosmosDBContainerDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <param name="cosmoscontainerdetailspaginationparameters">Pagination parameters for the Cosmos DB - Container category.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCosmosDBContainerDetailsViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Azure.Templates.AdditionalParameters.CosmosContainerDetailsPaginationParameters cosmoscontainerdetailspaginationparameters);

    /// <summary>
    /// Get CosmosDBScriptDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCosmosDBScriptDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get CosmosDBDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCosmosDBDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get DataFactoryPipelineDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetDataFactoryPipelineDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get DataFactoryDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetDataFactoryDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get EventGridTopicSubscriptionDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetEventGridTopicSubscriptionDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get EventGridTopicDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetEventGridTopicDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get EventHubNamespaceDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetEventHubNamespaceDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get EventHubDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetEventHubDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get FunctionDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetFunctionDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get KeyVaultDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetKeyVaultDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get ResourceGroupDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetResourceGroupDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get StorageQueueDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetStorageQueueDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get StorageAccountDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetStorageAccountDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get WebJobContinuousDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetWebJobContinuousDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get WebJobTriggeredDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetWebJobTriggeredDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get WebSiteFunctionAppDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetWebSiteFunctionAppDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get WebSiteWebAppDetailsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetWebSiteWebAppDetailsViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - Edit

    /// <summary>
    /// Get APIManagementServiceAPIEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAPIManagementServiceAPIEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get APIManagementServiceCertificateEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAPIManagementServiceCertificateEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get APIManagementServiceLoggerEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAPIManagementServiceLoggerEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get AppRegistrationEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAppRegistrationEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get ApplicationInsightsEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetApplicationInsightsEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get CertificateEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCertificateEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get CosmosDBScriptEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCosmosDBScriptEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get CosmosDBEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCosmosDBEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get DataFactoryPipelineEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetDataFactoryPipelineEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get EventHubEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetEventHubEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get FunctionEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetFunctionEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get KeyVaultEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetKeyVaultEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get StorageBlobContainerEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetStorageBlobContainerEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get StorageFileShareEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetStorageFileShareEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get StorageQueueEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetStorageQueueEditViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get WebJobTriggeredEditViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific EditViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetWebJobTriggeredEditViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - Test

    /// <summary>
    /// Get APIManagementServiceAPITestViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific TestViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetAPIManagementServiceAPITestViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - Queries

    /// <summary>
    /// Get ApplicationInsightsQueriesViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific QueriesViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetApplicationInsightsQueriesViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - Logs

    /// <summary>
    /// Get ContainerAppLogsViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <param name="containerapplogspaginationparameters">Pagination parameters for the Container App - (main) category.</param>
    /// <returns>The specific LogsViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetContainerAppLogsViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Azure.Templates.AdditionalParameters.ContainerAppLogsPaginationParameters containerapplogspaginationparameters);

    #endregion

    #region Abstract Method Templates - Post

    /// <summary>
    /// Get CosmosDBContainerPostViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific PostViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCosmosDBContainerPostViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Get EventHubPostViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific PostViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetEventHubPostViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - CreateContainer

    /// <summary>
    /// Get CosmosDBCreateContainerViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific CreateContainerViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCosmosDBCreateContainerViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - Keys

    /// <summary>
    /// Get CosmosDBKeysViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific KeysViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCosmosDBKeysViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - Query

    /// <summary>
    /// Get CosmosDBQueryViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific QueryViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCosmosDBQueryViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - Throughput

    /// <summary>
    /// Get CosmosDBThroughputViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ThroughputViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetCosmosDBThroughputViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - DataFactoryPipelineFailedRunHistory

    /// <summary>
    /// Get DataFactoryPipelineFailedRunHistoryViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific DataFactoryPipelineFailedRunHistoryViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetDataFactoryPipelineFailedRunHistoryViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - DataFactoryPipelineHistory

    /// <summary>
    /// Get DataFactoryPipelineHistoryViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <param name="dfpaginationparameters">Pagination parameters for the Data Factory Pipeline category.</param>
    /// <returns>The specific DataFactoryPipelineHistoryViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetDataFactoryPipelineHistoryViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Azure.Templates.AdditionalParameters.DFPaginationParameters dfpaginationparameters);

    #endregion

    #region Abstract Method Templates - FunctionFailedExecutionHistory

    /// <summary>
    /// Get FunctionFailedExecutionHistoryViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific FunctionFailedExecutionHistoryViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetFunctionFailedExecutionHistoryViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - FunctionHistory

    /// <summary>
    /// Get FunctionHistoryViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <param name="fhpaginationparameters">Pagination parameters for the Function category.</param>
    /// <returns>The specific FunctionHistoryViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetFunctionHistoryViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Azure.Templates.AdditionalParameters.FHPaginationParameters fhpaginationparameters);

    #endregion

    #region Abstract Method Templates - WebJobContinuousHistory

    /// <summary>
    /// Get WebJobContinuousHistoryViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <param name="wjcpaginationparameters">Pagination parameters for the Web Job - Continuous category.</param>
    /// <returns>The specific WebJobContinuousHistoryViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetWebJobContinuousHistoryViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Azure.Templates.AdditionalParameters.WJCPaginationParameters wjcpaginationparameters);

    #endregion

    #region Abstract Method Templates - WebJobTriggeredHistory

    /// <summary>
    /// Get WebJobTriggeredHistoryViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <param name="wjtpaginationparameters">Pagination parameters for the Web Job - Triggered category.</param>
    /// <returns>The specific WebJobTriggeredHistoryViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetWebJobTriggeredHistoryViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Azure.Templates.AdditionalParameters.WJTPaginationParameters wjtpaginationparameters);

    #endregion

    #region Abstract Method Templates - ManageFunctionKeys

    /// <summary>
    /// Get FunctionManageFunctionKeysViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific ManageFunctionKeysViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetFunctionManageFunctionKeysViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - StorageBlobContainerList

    /// <summary>
    /// Get StorageBlobContainerListViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <returns>The specific StorageBlobContainerListViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetStorageBlobContainerListViewModelAsync(string resourceName, string applicationName);

    #endregion

    #region Abstract Method Templates - StorageFileShareList

    /// <summary>
    /// Get StorageFileShareListViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <param name="storagefilesharepaginationparameters">Pagination parameters for the Storage - File Share category.</param>
    /// <returns>The specific StorageFileShareListViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetStorageFileShareListViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Azure.Templates.AdditionalParameters.StorageFileSharePaginationParameters storagefilesharepaginationparameters);

    #endregion

    #region Abstract Method Templates - StorageQueueList

    /// <summary>
    /// Get StorageQueueListViewModel
    /// </summary>
    /// <param name="resourceName">ResourceName of Resource from Instances.json.</param>
    /// <param name="applicationName">ApplicationName of Resource from Instances.json.</param>
    /// <param name="storagequeuepaginationparameters">Pagination parameters for the Storage - Queue category.</param>
    /// <returns>The specific StorageQueueListViewModel expected by Gallerel Monitor front-end.</returns>
    protected abstract Task<object> GetStorageQueueListViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Azure.Templates.AdditionalParameters.StorageQueuePaginationParameters storagequeuepaginationparameters);

    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="logger">ILogger of type ActionsController.</param>
    public ActionsControllerGenerated(ILogger logger) : base(logger)
    {
        // The file name is relative, so it resolves against the process working directory when it
        // is opened.
        _settingsFile = "Settings.json";
    }

    #region Details

    /// <summary>
    /// Details covers the widest set of categories. The pagination object is bound from the request
    /// for every call, but only the Cosmos DB container handler uses it.
    /// </summary>
    [Route("Details")]
    [HttpGet()]
    public async Task<ActionResult<ApiCollectionDto>> Details(string resourceName, string categoryName, string applicationName, Gallerel.Agent.Azure.Templates.AdditionalParameters.CosmosContainerDetailsPaginationParameters cosmoscontainerdetailspaginationparameters)
    {
        // The switch compares strings exactly, so category names must match character for
        // character, including case, spaces and the " - " separator. A null or unlisted name falls
        // through to default.
        switch (categoryName)
        {
            case "AI Diagnostics":

                return await AIDiagnosticsDetails(resourceName, applicationName);

            case "API Management Service - API":

                return await APIManagementServiceAPIDetails(resourceName, applicationName);

            case "API Management Service - Certificate":

                return await APIManagementServiceCertificateDetails(resourceName, applicationName);

            case "API Management Service - Logger":

                return await APIManagementServiceLoggerDetails(resourceName, applicationName);

            // This is the parent service entry. Its sub-resource categories above it are distinct
            // strings, not prefixes, so they never shadow this case.
            case "API Management Service":

                return await APIManagementServiceDetails(resourceName, applicationName);

            case "App Registration":

                return await AppRegistrationDetails(resourceName, applicationName);

            case "Application Insights":

                return await ApplicationInsightsDetails(resourceName, applicationName);

            case "Azure Subscription":

                return await AzureSubscriptionDetails(resourceName, applicationName);

            case "Certificate":

                return await CertificateDetails(resourceName, applicationName);

            case "Container App - Environment":

                return await ContainerAppEnvironmentDetails(resourceName, applicationName);

            // "Container App" and "Container App - Environment" are separate exact keys, so case
            // order does not matter here.
            case "Container App":

                return await ContainerAppDetails(resourceName, applicationName);

            case "Cosmos DB - Container":

                // This is the only Details branch that forwards the pagination parameters. Every
                // other category ignores them even when the request supplies them.
                return await CosmosDBContainerDetails(resourceName, applicationName,cosmoscontainerdetailspaginationparameters);

            case "Cosmos DB - Script":

                return await CosmosDBScriptDetails(resourceName, applicationName);

            // "Cosmos DB" only matches the account itself. Containers and scripts have their own
            // category strings.
            case "Cosmos DB":

                return await CosmosDBDetails(resourceName, applicationName);

            case "Data Factory Pipeline":

                return await DataFactoryPipelineDetails(resourceName, applicationName);

            case "Data Factory":

                return await DataFactoryDetails(resourceName, applicationName);

            case "Event Grid Topic Subscription":

                return await EventGridTopicSubscriptionDetails(resourceName, applicationName);

            case "Event Grid Topic":

                return await EventGridTopicDetails(resourceName, applicationName);

            case "Event Hub - Namespace":

                return await EventHubNamespaceDetails(resourceName, applicationName);

            // "Event Hub" and "Event Hub - Namespace" are matched independently. Adding a similar
            // name needs its own case.
            case "Event Hub":

                return await EventHubDetails(resourceName, applicationName);

            case "Function":

                return await FunctionDetails(resourceName, applicationName);

            case "Key Vault":

                return await KeyVaultDetails(resourceName, applicationName);

            case "Resource Group":

                return await ResourceGroupDetails(resourceName, applicationName);

            case "Storage - Queue":

                return await StorageQueueDetails(resourceName, applicationName);

            case "Storage Account":

                return await StorageAccountDetails(resourceName, applicationName);

            case "Web Job - Continuous":

                return await WebJobContinuousDetails(resourceName, applicationName);

            case "Web Job - Triggered":

                return await WebJobTriggeredDetails(resourceName, applicationName);

            case "Web Site - Function App":

                return await WebSiteFunctionAppDetails(resourceName, applicationName);

            case "Web Site - Web App":

                return await WebSiteWebAppDetails(resourceName, applicationName);

            default:

                // Unknown categories throw a plain Exception rather than returning a 404 result.
                // Unless middleware elsewhere maps it, the client sees a server error.
                throw new Exception($"Category \'{categoryName}\' not found");;
        }
    }

    #endregion

    #region Edit

    /// <summary>
    /// Edit supports only a subset of the Details categories. Categories missing here, such as
    /// Container App or Resource Group, throw instead.
    /// </summary>
    [Route("Edit")]
    [HttpGet()]
    public async Task<ActionResult<ApiCollectionDto>> Edit(string resourceName, string categoryName, string applicationName)
    {
        // Uses the same exact, case-sensitive matching as Details. A null categoryName reaches
        // default.
        switch (categoryName)
        {
            case "API Management Service - API":

                return await APIManagementServiceAPIEdit(resourceName, applicationName);

            case "API Management Service - Certificate":

                return await APIManagementServiceCertificateEdit(resourceName, applicationName);

            case "API Management Service - Logger":

                return await APIManagementServiceLoggerEdit(resourceName, applicationName);

            case "App Registration":

                return await AppRegistrationEdit(resourceName, applicationName);

            case "Application Insights":

                return await ApplicationInsightsEdit(resourceName, applicationName);

            case "Certificate":

                return await CertificateEdit(resourceName, applicationName);

            case "Cosmos DB - Script":

                return await CosmosDBScriptEdit(resourceName, applicationName);

            case "Cosmos DB":

                return await CosmosDBEdit(resourceName, applicationName);

            case "Data Factory Pipeline":

                return await DataFactoryPipelineEdit(resourceName, applicationName);

            case "Event Hub":

                return await EventHubEdit(resourceName, applicationName);

            case "Function":

                return await FunctionEdit(resourceName, applicationName);

            case "Key Vault":

                return await KeyVaultEdit(resourceName, applicationName);

            // The blob container and file share categories appear in Edit but not in Details, so
            // their names must match what the front-end sends for this route.
            case "Storage - Blob Container":

                return await StorageBlobContainerEdit(resourceName, applicationName);

            case "Storage - File Share":

                return await StorageFileShareEdit(resourceName, applicationName);

            case "Storage - Queue":

                return await StorageQueueEdit(resourceName, applicationName);

            case "Web Job - Triggered":

                return await WebJobTriggeredEdit(resourceName, applicationName);

            default:

                // Same failure path as Details: an unmatched category raises an Exception, not an
                // HTTP error result.
                throw new Exception($"Category \'{categoryName}\' not found");;
        }
    }

    #endregion

    #region Test

    /// <summary>
    /// Test has a single supported category, so a plain if replaces the switch. Every other value,
    /// null included, throws.
    /// </summary>
    [Route("Test")]
    [HttpGet()]
    public async Task<ActionResult<ApiCollectionDto>> Test(string resourceName, string categoryName, string applicationName)
    {

        // The == comparison on strings is ordinal and case-sensitive, the same as the switch cases
        // elsewhere.
        if (categoryName == "API Management Service - API")

            return await APIManagementServiceAPITest(resourceName, applicationName);

        else

            throw new Exception($"Category '{categoryName}' not found");
    }

    #endregion

    #region Queries

    /// <summary>
    /// Only Application Insights offers a Queries view. Any other category throws.
    /// </summary>
    [Route("Queries")]
    [HttpGet()]
    public async Task<ActionResult<ApiCollectionDto>> Queries(string resourceName, string categoryName, string applicationName)
    {

        // A null categoryName fails this comparison and ends in the else branch.
        if (categoryName == "Application Insights")

            return await ApplicationInsightsQueries(resourceName, applicationName);

        else

            throw new Exception($"Category '{categoryName}' not found");
    }

    #endregion

    #region Logs

    /// <summary>
    /// Logs takes pagination parameters, which are passed on only for the Container App category.
    /// </summary>
    [Route("Logs")]
    [HttpGet()]
    public async Task<ActionResult<ApiCollectionDto>> Logs(string resourceName, string categoryName, string applicationName, Gallerel.Agent.Azure.Templates.AdditionalParameters.ContainerAppLogsPaginationParameters containerapplogspaginationparameters)
    {

        // This must match the exact string that Details uses for the main Container App category,
        // not the Environment one.
        if (categoryName == "Container App")

            return await ContainerAppLogs(resourceName, applicationName,containerapplogspaginationparameters);

        else

            throw new Exception($"Category '{categoryName}' not found");
    }

    #endregion

    #region Post

    /// <summary>
    /// Despite its name, this action is bound to HTTP GET like the others. It returns a view model
    /// for the given category.
    /// </summary>
    [Route("Post")]
    [HttpGet()]
    public async Task<ActionResult<ApiCollectionDto>> Post(string resourceName, string categoryName, string applicationName)
    {
        // Two categories are supported. The Cosmos DB entry is the container sub-category, not the
        // account.
        switch (categoryName)
        {
            case "Cosmos DB - Container":

                return await CosmosDBContainerPost(resourceName, applicationName);

            case "Event Hub":

                return await EventHubPost(resourceName, applicationName);

            default:

                // Unmatched categories throw, consistent with the other actions.
                throw new Exception($"Category \'{categoryName}\' not found");;
        }
    }

    #endregion

    #region CreateContainer

    /// <summary>
    /// Container creation is keyed on the Cosmos DB account category, not on "Cosmos DB -
    /// Container".
    /// </summary>
    [Route("CreateContainer")]
    [HttpGet()]
    public async Task<ActionResult<ApiCollectionDto>> CreateContainer(string resourceName, string categoryName, string applicationName)
    {

        // Any other category, null included, throws.
        if (categoryName == "Cosmos DB")

            return await CosmosDBCreateContainer(resourceName, applicationName);

        else

            throw new Exception($"Category '{categoryName}' not found");
    }

    #endregion

    #region Keys

    /// <summary>
    /// Only the Cosmos DB account category exposes Keys.
    /// </summary>
    [Route("Keys")]
    [HttpGet()]
    public async Task<ActionResult<ApiCollectionDto>> Keys(string resourceName, string categoryName, string applicationName)
    {

        // This is an exact match on "Cosmos DB". Sub-categories such as "Cosmos DB - Container"
        // throw.
        if (categoryName == "Cosmos DB")

            return await CosmosDBKeys(resourceName, applicationName);

        else

            throw new Exception($"Category '{categoryName}' not found");
    }

    #endregion

    #region Query

    /// <summary>
    /// The Query route is for Cosmos DB. Application Insights uses the separate Queries route.
    /// </summary>
    [Route("Query")]
    [HttpGet()]
    public async Task<ActionResult<ApiCollectionDto>> Query(string resourceName, string categoryName, string applicationName)
    {

        // This is an exact match. Any other value raises an Exception.
        if (categoryName == "Cosmos DB")

            return await CosmosDBQuery(resourceName, applicationName);

        else

            throw new Exception($"Category '{categoryName}' not found");
    }

    #endregion

    #region Throughput

    /// <summary>
    /// Throughput is served only for the Cosmos DB account category.
    /// </summary>
    [Route("Throughput")]
    [HttpGet()]
    public async Task<ActionResult<ApiCollectionDto>> Throughput(string resourceName, string categoryName, string applicationName)
    {

        // Other categories, null included, throw.
        if (categoryName == "Cosmos DB")

            return await CosmosDBThroughput(resourceName, applicationName);

        else

            throw new Exception($"Category '{categoryName}' not found");
    }

    #endregion

}
