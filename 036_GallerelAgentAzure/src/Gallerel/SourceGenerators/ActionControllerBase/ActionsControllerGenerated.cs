/*
 * Provides an abstract MVC controller base with nine GET actions: Details, Edit, Test, Queries,
 * Logs, Post, CreateContainer, Keys and Query. Each action reads a category name from the request
 * and switches on it to call the matching per-category helper, passing the resource and
 * application names through unchanged. If an action does not list the category, it throws instead
 * of returning a result. The class also declares one abstract view-model builder per category and
 * view, which a concrete subclass must implement before it can be instantiated. Its only state is
 * _settingsFile, which the constructor sets to "Settings.json" while handing the logger to
 * ActionsControllerBase.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Azure.Controllers;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.SecretManagement;

namespace Gallerel.SourceGenerators.ActionControllerBase;

/// <summary>
/// This file is generated.
/// <br/>
/// Abstract class for the generated action controller
/// </summary>
public abstract partial class ActionsControllerGenerated : ActionsControllerBase
{
    /// <summary>
    /// Name of the Settings file.
    /// </summary>
    protected string _settingsFile;

    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAPIManagementServiceAPIDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAPIManagementServiceCertificateDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAPIManagementServiceLoggerDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAPIManagementServiceDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAppRegistrationDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetApplicationInsightsDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAzureSubscriptionDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCertificateDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetContainerAppEnvironmentDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetContainerAppDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCosmosDBContainerDetailsViewModelAsync(string resourceName, string applicationName, CosmosContainerDetailsPaginationParameters cosmoscontainerdetailspaginationparameters);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCosmosDBScriptDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCosmosDBDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetDataFactoryPipelineDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetDataFactoryDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetEventGridTopicSubscriptionDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetEventGridTopicDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetEventHubNamespaceDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetEventHubDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetFunctionDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetKeyVaultDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetResourceGroupDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetSQLManagedInstanceDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetStorageQueueDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetStorageAccountDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetWebJobContinuousDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetWebJobTriggeredDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetWebSiteFunctionAppDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetWebSiteWebAppDetailsViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAPIManagementServiceAPIEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAPIManagementServiceCertificateEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAPIManagementServiceLoggerEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAppRegistrationEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetApplicationInsightsEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCertificateEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCosmosDBScriptEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCosmosDBEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetDataFactoryPipelineEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetEventHubEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetFunctionEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetKeyVaultEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetSQLManagedInstanceEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetStorageBlobContainerEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetStorageFileShareEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetStorageQueueEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetWebJobTriggeredEditViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetAPIManagementServiceAPITestViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetApplicationInsightsQueriesViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetContainerAppLogsViewModelAsync(string resourceName, string applicationName, ContainerAppLogsPaginationParameters containerapplogspaginationparameters);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCosmosDBContainerPostViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetEventHubPostViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCosmosDBCreateContainerViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCosmosDBKeysViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCosmosDBQueryViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetCosmosDBThroughputViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetDataFactoryPipelineFailedRunHistoryViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetDataFactoryPipelineHistoryViewModelAsync(string resourceName, string applicationName, DFPaginationParameters dfpaginationparameters);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetFunctionFailedExecutionHistoryViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetFunctionHistoryViewModelAsync(string resourceName, string applicationName, FHPaginationParameters fhpaginationparameters);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetSQLManagedInstanceHistoryViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetWebJobContinuousHistoryViewModelAsync(string resourceName, string applicationName, WJCPaginationParameters wjcpaginationparameters);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetWebJobTriggeredHistoryViewModelAsync(string resourceName, string applicationName, WJTPaginationParameters wjtpaginationparameters);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetFunctionManageFunctionKeysViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetStorageBlobContainerListViewModelAsync(string resourceName, string applicationName);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetStorageFileShareListViewModelAsync(string resourceName, string applicationName, StorageFileSharePaginationParameters storagefilesharepaginationparameters);
    /// <summary>
    /// Abstract actions <see cref="ActionsController"/>.
    /// </summary>
    protected abstract Task<object> GetStorageQueueListViewModelAsync(string resourceName, string applicationName, StorageQueuePaginationParameters storagequeuepaginationparameters);

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="logger">The <see cref="ILogger"/>.</param>
    public ActionsControllerGenerated(ILogger logger)
        : base(logger) => _settingsFile = "Settings.json";

    /// <summary>
    /// Method for information from the agent.
    /// </summary>
    /// <param name="resourceName">Name of the measured resource.</param>
    /// <param name="categoryName">Name of the category that implemented the method.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <param name="cosmoscontainerdetailspaginationparameters">Pagination parameters.</param>
    /// <returns>An <see cref="ActionResult"/> of type <see cref="ApiCollectionDto"/>.</returns>
    [Route("Details")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Details(string resourceName, string categoryName, string applicationName, CosmosContainerDetailsPaginationParameters cosmoscontainerdetailspaginationparameters)
    {
        // Dispatch is an exact, case-sensitive, whole-string match on categoryName, so "cosmos db"
        // or "Cosmos DB " with a trailing space finds no case, and a null categoryName matches
        // none either. Because labels are compared whole, a longer label such as "Cosmos DB -
        // Container" never falls into the shorter "Cosmos DB" case, and the order of the cases has
        // no effect. resourceName and applicationName reach the helper unchecked, so empty or null
        // values are passed straight through.
        switch (categoryName)
        {
            // Only Details accepts "AI Diagnostics"; sending this category to Edit, Test or any
            // other action reaches that action's throw.
            case "AI Diagnostics":
                return await AIDiagnosticsDetails(resourceName: resourceName, applicationName: applicationName);
            // Besides Details, this label is dispatched by Edit and by Test, and it is the only
            // category Test accepts. It stays distinct from the bare "API Management Service"
            // label below because matching is on the whole string.
            case "API Management Service - API":
                return await APIManagementServiceAPIDetails(resourceName: resourceName, applicationName: applicationName);
            // The Certificate and Logger variants of API Management Service are each accepted by
            // Details and Edit only.
            case "API Management Service - Certificate":
                return await APIManagementServiceCertificateDetails(resourceName: resourceName, applicationName: applicationName);
            case "API Management Service - Logger":
                return await APIManagementServiceLoggerDetails(resourceName: resourceName, applicationName: applicationName);
            // The bare service label is handled only here; Edit has no case for it, so an edit
            // request for "API Management Service" throws.
            case "API Management Service":
                return await APIManagementServiceDetails(resourceName: resourceName, applicationName: applicationName);
            // App Registration is accepted by Details and Edit.
            case "App Registration":
                return await AppRegistrationDetails(resourceName: resourceName, applicationName: applicationName);
            // Application Insights has a third view: besides Details and Edit, the Queries action
            // also dispatches it.
            case "Application Insights":
                return await ApplicationInsightsDetails(resourceName: resourceName, applicationName: applicationName);
            // Azure Subscription, like Resource Group and Storage Account further down, is
            // reachable through Details alone.
            case "Azure Subscription":
                return await AzureSubscriptionDetails(resourceName: resourceName, applicationName: applicationName);
            // The standalone "Certificate" label is separate from "API Management Service -
            // Certificate", and both are accepted by Details and Edit.
            case "Certificate":
                return await CertificateDetails(resourceName: resourceName, applicationName: applicationName);
            // The environment label is reachable only through Details, while plain "Container App"
            // below is also served by Logs with its own pagination parameters.
            case "Container App - Environment":
                return await ContainerAppEnvironmentDetails(resourceName: resourceName, applicationName: applicationName);
            case "Container App":
                return await ContainerAppDetails(resourceName: resourceName, applicationName: applicationName);
            // This is the only Details case that forwards
            // cosmoscontainerdetailspaginationparameters; every other category receives just the
            // two names, so the bound pagination object is ignored for them. The same category is
            // also accepted by Post, but not by Edit, CreateContainer, Keys or Query.
            case "Cosmos DB - Container":
                // The pagination object is handed over as received, with no defaults or range
                // checks applied in this action.
                return await CosmosDBContainerDetails(resourceName: resourceName, applicationName: applicationName, cosmoscontainerdetailspaginationparameters: cosmoscontainerdetailspaginationparameters);
            case "Cosmos DB - Script":
                return await CosmosDBScriptDetails(resourceName: resourceName, applicationName: applicationName);
            // Cosmos DB is accepted by more actions than any other category: Details, Edit,
            // CreateContainer, Keys and Query all dispatch it. The container and script labels
            // above are matched separately and never reach the Cosmos DB cases in those actions.
            case "Cosmos DB":
                return await CosmosDBDetails(resourceName: resourceName, applicationName: applicationName);
            // The pipeline label is also accepted by Edit, whereas the plain "Data Factory" label
            // below is reachable only through Details.
            case "Data Factory Pipeline":
                return await DataFactoryPipelineDetails(resourceName: resourceName, applicationName: applicationName);
            case "Data Factory":
                return await DataFactoryDetails(resourceName: resourceName, applicationName: applicationName);
            // Both Event Grid labels, topic subscription and topic, are served only by Details.
            case "Event Grid Topic Subscription":
                return await EventGridTopicSubscriptionDetails(resourceName: resourceName, applicationName: applicationName);
            case "Event Grid Topic":
                return await EventGridTopicDetails(resourceName: resourceName, applicationName: applicationName);
            // The namespace label is reachable only through Details; plain "Event Hub" below is
            // also dispatched by Edit and Post.
            case "Event Hub - Namespace":
                return await EventHubNamespaceDetails(resourceName: resourceName, applicationName: applicationName);
            case "Event Hub":
                return await EventHubDetails(resourceName: resourceName, applicationName: applicationName);
            // Function is accepted by Details and Edit.
            case "Function":
                return await FunctionDetails(resourceName: resourceName, applicationName: applicationName);
            // Key Vault is accepted by Details and Edit.
            case "Key Vault":
                return await KeyVaultDetails(resourceName: resourceName, applicationName: applicationName);
            // Resource Group has no case in any other action, so Details is its only entry point.
            case "Resource Group":
                return await ResourceGroupDetails(resourceName: resourceName, applicationName: applicationName);
            // SQL Managed Instance is accepted by Details and Edit.
            case "SQL Managed Instance":
                return await SQLManagedInstanceDetails(resourceName: resourceName, applicationName: applicationName);
            // Storage - Queue is the only storage label that Details shares with Edit. "Storage -
            // Blob Container" and "Storage - File Share" have Edit cases but no Details case, so a
            // details request for either of them throws.
            case "Storage - Queue":
                return await StorageQueueDetails(resourceName: resourceName, applicationName: applicationName);
            // Storage Account is served by Details only; none of the other actions list it.
            case "Storage Account":
                return await StorageAccountDetails(resourceName: resourceName, applicationName: applicationName);
            // The continuous web job label is reachable only through Details, while the triggered
            // label below is also accepted by Edit.
            case "Web Job - Continuous":
                return await WebJobContinuousDetails(resourceName: resourceName, applicationName: applicationName);
            // Web Job - Triggered is accepted by Details and Edit.
            case "Web Job - Triggered":
                return await WebJobTriggeredDetails(resourceName: resourceName, applicationName: applicationName);
            // Both Web Site labels, Function App and Web App, are served only by Details.
            case "Web Site - Function App":
                return await WebSiteFunctionAppDetails(resourceName: resourceName, applicationName: applicationName);
            case "Web Site - Web App":
                return await WebSiteWebAppDetails(resourceName: resourceName, applicationName: applicationName);
        }

        // Reached when no case matched, including for a null or misspelled category. The
        // interpolated message carries the received name, and the exception leaves the action in
        // place of an ActionResult, so the caller gets no ApiCollectionDto. Every action below
        // ends the same way.
        throw new Exception($"Category '{categoryName}' not found");
    }

    /// <summary>
    /// Method for editing the agent.
    /// </summary>
    /// <param name="resourceName">Name of the measured resource.</param>
    /// <param name="categoryName">Name of the category that implemented the method.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <returns>An <see cref="ActionResult"/> of type <see cref="ApiCollectionDto"/>.</returns>
    [Route("Edit")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Edit(string resourceName, string categoryName, string applicationName)
    {
        // Edit dispatches seventeen categories, a different set from Details: it adds the Blob
        // Container and File Share storage labels and leaves out Details-only ones such as AI
        // Diagnostics, Resource Group or Container App. Matching follows the same exact
        // whole-string rule, and a category must be listed here even when Details already handles
        // it.
        switch (categoryName)
        {
            // Test accepts this same label as well, so an API Management Service API can be
            // reached through Details, Edit and Test.
            case "API Management Service - API":
                return await APIManagementServiceAPIEdit(resourceName: resourceName, applicationName: applicationName);
            case "API Management Service - Certificate":
                return await APIManagementServiceCertificateEdit(resourceName: resourceName, applicationName: applicationName);
            case "API Management Service - Logger":
                return await APIManagementServiceLoggerEdit(resourceName: resourceName, applicationName: applicationName);
            case "App Registration":
                return await AppRegistrationEdit(resourceName: resourceName, applicationName: applicationName);
            case "Application Insights":
                return await ApplicationInsightsEdit(resourceName: resourceName, applicationName: applicationName);
            case "Certificate":
                return await CertificateEdit(resourceName: resourceName, applicationName: applicationName);
            // Only the script label and the plain Cosmos DB label are editable; "Cosmos DB -
            // Container" has no Edit case and throws here.
            case "Cosmos DB - Script":
                return await CosmosDBScriptEdit(resourceName: resourceName, applicationName: applicationName);
            case "Cosmos DB":
                return await CosmosDBEdit(resourceName: resourceName, applicationName: applicationName);
            case "Data Factory Pipeline":
                return await DataFactoryPipelineEdit(resourceName: resourceName, applicationName: applicationName);
            // Event Hub is editable, but "Event Hub - Namespace" is not listed in Edit.
            case "Event Hub":
                return await EventHubEdit(resourceName: resourceName, applicationName: applicationName);
            case "Function":
                return await FunctionEdit(resourceName: resourceName, applicationName: applicationName);
            case "Key Vault":
                return await KeyVaultEdit(resourceName: resourceName, applicationName: applicationName);
            case "SQL Managed Instance":
                return await SQLManagedInstanceEdit(resourceName: resourceName, applicationName: applicationName);
            // The Blob Container and File Share labels appear in Edit but in no other action here,
            // so Edit is their only entry point.
            case "Storage - Blob Container":
                return await StorageBlobContainerEdit(resourceName: resourceName, applicationName: applicationName);
            case "Storage - File Share":
                return await StorageFileShareEdit(resourceName: resourceName, applicationName: applicationName);
            // Storage - Queue is handled by both Details and Edit.
            case "Storage - Queue":
                return await StorageQueueEdit(resourceName: resourceName, applicationName: applicationName);
            // Only the triggered web job is editable; "Web Job - Continuous" has no case in Edit.
            case "Web Job - Triggered":
                return await WebJobTriggeredEdit(resourceName: resourceName, applicationName: applicationName);
        }

        // Thrown for any category outside the seventeen above, such as "Container App" or "Cosmos
        // DB - Container", even though Details accepts those.
        throw new Exception($"Category '{categoryName}' not found");
    }

    /// <summary>
    /// Method for testing the agent.
    /// </summary>
    /// <param name="resourceName">Name of the measured resource.</param>
    /// <param name="categoryName">Name of the category that implemented the method.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <returns>An <see cref="ActionResult"/> of type <see cref="ApiCollectionDto"/>.</returns>
    [Route("Test")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Test(string resourceName, string categoryName, string applicationName)
    {
        // Test has a single case, so every category other than "API Management Service - API" ends
        // at the throw.
        switch (categoryName)
        {
            case "API Management Service - API":
                // Only the two names are forwarded; Test takes no pagination or other extra
                // parameters.
                return await APIManagementServiceAPITest(resourceName: resourceName, applicationName: applicationName);
        }

        // For Test, even the plain "API Management Service" label and its Certificate and Logger
        // variants land here.
        throw new Exception($"Category '{categoryName}' not found");
    }

    /// <summary>
    /// Method for queries in the agent.
    /// </summary>
    /// <param name="resourceName">Name of the measured resource.</param>
    /// <param name="categoryName">Name of the category that implemented the method.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <returns>An <see cref="ActionResult"/> of type <see cref="ApiCollectionDto"/>.</returns>
    [Route("Queries")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Queries(string resourceName, string categoryName, string applicationName)
    {
        // Queries has one case, "Application Insights". It is distinct from the singular Query
        // action further down, which accepts only "Cosmos DB".
        switch (categoryName)
        {
            case "Application Insights":
                // The Application Insights label is matched exactly as Details and Edit match it.
                return await ApplicationInsightsQueries(resourceName: resourceName, applicationName: applicationName);
        }

        // Any category other than "Application Insights", including "Cosmos DB", throws in
        // Queries.
        throw new Exception($"Category '{categoryName}' not found");
    }

    /// <summary>
    /// Method for logs in the agent.
    /// </summary>
    /// <param name="resourceName">Name of the measured resource.</param>
    /// <param name="categoryName">Name of the category that implemented the method.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <param name="containerapplogspaginationparameters">Pagination parameters.</param>
    /// <returns>An <see cref="ActionResult"/> of type <see cref="ApiCollectionDto"/>.</returns>
    [Route("Logs")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Logs(string resourceName, string categoryName, string applicationName, ContainerAppLogsPaginationParameters containerapplogspaginationparameters)
    {
        // Logs takes containerapplogspaginationparameters and passes it on only for "Container
        // App". For any other category the parameters are bound but unused, because the action
        // throws.
        switch (categoryName)
        {
            case "Container App":
                // The pagination object goes to the helper unchanged, in the same way Details
                // forwards its Cosmos container pagination object.
                return await ContainerAppLogs(resourceName: resourceName, applicationName: applicationName, containerapplogspaginationparameters: containerapplogspaginationparameters);
        }

        // "Container App - Environment" is not listed in Logs and ends here.
        throw new Exception($"Category '{categoryName}' not found");
    }

    /// <summary>
    /// Method for POST in the agent.
    /// </summary>
    /// <param name="resourceName">Name of the measured resource.</param>
    /// <param name="categoryName">Name of the category that implemented the method.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <returns>An <see cref="ActionResult"/> of type <see cref="ApiCollectionDto"/>.</returns>
    [Route("Post")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Post(string resourceName, string categoryName, string applicationName)
    {
        // Post dispatches two categories, "Cosmos DB - Container" and "Event Hub", and, like every
        // action here, is routed for GET requests. The plain "Cosmos DB" label is not accepted by
        // Post.
        switch (categoryName)
        {
            case "Cosmos DB - Container":
                // Unlike Details, this container case passes no pagination parameters, only the
                // two names.
                return await CosmosDBContainerPost(resourceName: resourceName, applicationName: applicationName);
            case "Event Hub":
                // Event Hub is also served by Details and Edit; its namespace label is not
                // accepted by Post.
                return await EventHubPost(resourceName: resourceName, applicationName: applicationName);
        }

        // Categories other than the two listed, including "Cosmos DB" and "Event Hub - Namespace",
        // throw in Post.
        throw new Exception($"Category '{categoryName}' not found");
    }

    /// <summary>
    /// Method for CreateContainer in the agent.
    /// </summary>
    /// <param name="resourceName">Name of the measured resource.</param>
    /// <param name="categoryName">Name of the category that implemented the method.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <returns>An <see cref="ActionResult"/> of type <see cref="ApiCollectionDto"/>.</returns>
    [Route("CreateContainer")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> CreateContainer(string resourceName, string categoryName, string applicationName)
    {
        // CreateContainer accepts only the plain "Cosmos DB" label; the container and script
        // labels do not match and throw.
        switch (categoryName)
        {
            case "Cosmos DB":
                // The resource and application names are passed through unchanged, as in every
                // other case.
                return await CosmosDBCreateContainer(resourceName: resourceName, applicationName: applicationName);
        }

        // Every other category ends here, because CreateContainer has no case beyond Cosmos DB.
        throw new Exception($"Category '{categoryName}' not found");
    }

    /// <summary>
    /// Method for keys in the agent.
    /// </summary>
    /// <param name="resourceName">Name of the measured resource.</param>
    /// <param name="categoryName">Name of the category that implemented the method.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <returns>An <see cref="ActionResult"/> of type <see cref="ApiCollectionDto"/>.</returns>
    [Route("Keys")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Keys(string resourceName, string categoryName, string applicationName)
    {
        // Keys, like CreateContainer and Query, serves only "Cosmos DB".
        switch (categoryName)
        {
            case "Cosmos DB":
                // The same two names reach the Cosmos DB keys helper with no extra parameters.
                return await CosmosDBKeys(resourceName: resourceName, applicationName: applicationName);
        }

        // Any other category, including "Cosmos DB - Container", throws in Keys.
        throw new Exception($"Category '{categoryName}' not found");
    }

    /// <summary>
    /// Method for query in the agent.
    /// </summary>
    /// <param name="resourceName">Name of the measured resource.</param>
    /// <param name="categoryName">Name of the category that implemented the method.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <returns>An <see cref="ActionResult"/> of type <see cref="ApiCollectionDto"/>.</returns>
    [Route("Query")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Query(string resourceName, string categoryName, string applicationName)
    {
        // Query accepts only "Cosmos DB", while the plural Queries action handles "Application
        // Insights"; a request sent to the wrong one of the two throws.
        switch (categoryName)
        {
            case "Cosmos DB":
                // Only the two names are forwarded; Query takes no pagination parameters.
                return await CosmosDBQuery(resourceName: resourceName, applicationName: applicationName);
        }

        // This is the last of the dispatch actions. A new category for Query needs a case added
        // above this throw, or requests for it fail here.
        throw new Exception($"Category '{categoryName}' not found");
    }
}
