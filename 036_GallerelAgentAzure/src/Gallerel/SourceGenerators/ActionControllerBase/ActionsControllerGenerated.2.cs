/*
 * Routes agent requests about a monitored resource to one handler per category, and builds
 * single-item detail responses. The public actions Throughput, History, ManageFunctionKeys and
 * List take resourceName, categoryName and applicationName, while Save takes a posted body. Each
 * action does an exact, case-sensitive string match on the category to pick one handler, and
 * throws for any category it does not list. History and List accept one pagination object per
 * paged category and pass each object only to its own category's handler. The private Details
 * methods share one shape: await a category's view model, return 500 with the exception message if
 * that fails, and otherwise wrap the model in an ApiCollectionDto with the category's templates,
 * the request URL and the file version of the concrete controller's assembly.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OpenApi;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using System.Diagnostics;

namespace Gallerel.SourceGenerators.ActionControllerBase;

/// <summary>
///     Generated implementation of ControllerBase for Agent.Azure ActionsControllers.
/// </summary>
public abstract partial class ActionsControllerGenerated : Gallerel.Libraries.Agent.Controllers.ActionsControllerBase
{
    /// <summary>
    ///     Get Throughput SubItems for an Item
    /// </summary>
    /// <param name="resourceName">Name of resource</param>
    /// <param name="categoryName">Category for Item</param>
    /// <param name="applicationName">Current Application (used for querying Azure systems for data)</param>
    /// <returns>List of Throughput SubItems as JSON.</returns>
    [Route("Throughput")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Throughput(string resourceName, string categoryName, string applicationName)

        => categoryName switch
        {
            "Cosmos DB" => await CosmosDBThroughput(resourceName, applicationName),

            _ => throw new Exception($"Category '{categoryName}' not found")
        };    /// <summary>
    ///     Get SubItems for an Item
    /// </summary>
    /// <param name="resourceName">Name of resource</param>
    /// <param name="categoryName">Category for Item</param>
    /// <param name="applicationName">Current Application (used for querying Azure systems for data)</param>
    /// <returns>List of SubItems as JSON.</returns>
    [Route("History")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> History(string resourceName,
                                                                        string categoryName,
                                                                        string applicationName,
                                                                        DFPaginationParameters dfpaginationparameters,
                                                                        FHPaginationParameters fhpaginationparameters,
                                                                        WJCPaginationParameters wjcpaginationparameters,
                                                                        WJTPaginationParameters wjtpaginationparameters        )

        => categoryName switch
        {
            "Data Factory Pipeline - Failed Run" => await DataFactoryPipelineFailedRunHistory(resourceName, applicationName),
            "Data Factory Pipeline" => await DataFactoryPipelineHistory(resourceName, applicationName, dfpaginationparameters),
            "Function - Failed Execution" => await FunctionFailedExecutionHistory(resourceName, applicationName),
            "Function" => await FunctionHistory(resourceName, applicationName, fhpaginationparameters),
            "SQL Managed Instance" => await SQLManagedInstanceHistory(resourceName, applicationName),
            "Web Job - Continuous" => await WebJobContinuousHistory(resourceName, applicationName, wjcpaginationparameters),
            "Web Job - Triggered" => await WebJobTriggeredHistory(resourceName, applicationName, wjtpaginationparameters),

            _ => throw new Exception($"Category '{categoryName}' not found")
        };    /// <summary>
    ///     Manage Function Keys SubItems for an Item
    /// </summary>
    /// <param name="resourceName">Name of resource</param>
    /// <param name="categoryName">Category for Item</param>
    /// <param name="applicationName">Current Application (used for querying Azure systems for data)</param>
    /// <returns>List of Manage Function Keys SubItems as JSON.</returns>
    [Route("ManageFunctionKeys")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> ManageFunctionKeys(string resourceName, string categoryName, string applicationName)

        => categoryName switch
        {
            "Function" => await FunctionManageFunctionKeys(resourceName, applicationName),

            _ => throw new Exception($"Category '{categoryName}' not found")
        };    /// <summary>
    ///     Get List SubItems for an Item
    /// </summary>
    /// <param name="resourceName">Name of resource</param>
    /// <param name="categoryName">Category for Item</param>
    /// <param name="applicationName">Current Application (used for querying Azure systems for data)</param>
    /// <returns>List of List SubItems as JSON.</returns>
    [Route("List")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> List(string resourceName,
                                                                        string categoryName,
                                                                        string applicationName,
                                                                        StorageFileSharePaginationParameters storagefilesharepaginationparameters,
                                                                        StorageQueuePaginationParameters storagequeuepaginationparameters        )

        => categoryName switch
        {
            "Storage - Blob Container" => await StorageBlobContainerList(resourceName, applicationName),
            "Storage - File Share" => await StorageFileShareList(resourceName, applicationName, storagefilesharepaginationparameters),
            "Storage - Queue" => await StorageQueueList(resourceName, applicationName, storagequeuepaginationparameters),

            _ => throw new Exception($"Category '{categoryName}' not found")
        };    /// <summary>
    ///     Save
    /// </summary>
    /// <param name="data">Details from Form</param>
    /// <returns>Information as JSON.</returns>
    [Route("Save")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)

        => data.CategoryName switch
        {
            "AI Diagnostics" => await SaveAIDiagnostics(data),
            "API Management Service - API" => await SaveAPIManagementServiceAPI(data),
            "API Management Service - Certificate" => await SaveAPIManagementServiceCertificate(data),
            "API Management Service - Logger" => await SaveAPIManagementServiceLogger(data),
            "API Management Service" => await SaveAPIManagementService(data),
            "App Registration" => await SaveAppRegistration(data),
            "Application Insights" => await SaveApplicationInsights(data),
            "Azure Subscription" => await SaveAzureSubscription(data),
            "Certificate" => await SaveCertificate(data),
            "Container App - Environment" => await SaveContainerAppEnvironment(data),
            "Container App" => await SaveContainerApp(data),
            "Cosmos DB - Container" => await SaveCosmosDBContainer(data),
            "Cosmos DB - Script" => await SaveCosmosDBScript(data),
            "Cosmos DB" => await SaveCosmosDB(data),
            "Data Factory Pipeline - Failed Run" => await SaveDataFactoryPipelineFailedRun(data),
            "Data Factory Pipeline" => await SaveDataFactoryPipeline(data),
            "Data Factory" => await SaveDataFactory(data),
            "Event Grid Topic Subscription" => await SaveEventGridTopicSubscription(data),
            "Event Grid Topic" => await SaveEventGridTopic(data),
            "Event Hub - Namespace" => await SaveEventHubNamespace(data),
            "Event Hub" => await SaveEventHub(data),
            "Function - Failed Execution" => await SaveFunctionFailedExecution(data),
            "Function" => await SaveFunction(data),
            "Key Vault" => await SaveKeyVault(data),
            "Resource Group" => await SaveResourceGroup(data),
            "SQL Managed Instance" => await SaveSQLManagedInstance(data),
            "Storage - Blob Container" => await SaveStorageBlobContainer(data),
            "Storage - File Share" => await SaveStorageFileShare(data),
            "Storage - Queue" => await SaveStorageQueue(data),
            "Storage Account" => await SaveStorageAccount(data),
            "Web Job - Continuous" => await SaveWebJobContinuous(data),
            "Web Job - Triggered" => await SaveWebJobTriggered(data),
            "Web Site - Function App" => await SaveWebSiteFunctionApp(data),
            "Web Site - Web App" => await SaveWebSiteWebApp(data),

            _ => throw new Exception($"Category '{data.CategoryName}' not found")

        };    /// <summary>
    ///     AI Diagnostics - Details
    /// </summary>
    /// <param name="resourceName">Name of resource</param>
    /// <param name="applicationName">Current Application (used for querying Azure systems for data)</param>
    /// <returns>Details for AI Diagnostics as JSON.</returns>
    private async Task<ActionResult<ApiCollectionDto>> AIDiagnosticsDetails(
                    string resourceName
                    ,string applicationName)
    {
        // Declared outside the try so it can be read after it. Because the catch always returns,
        // the compiler treats the variable as definitely assigned once the try block completes. It
        // is typed as object so that ItemDto.Data can take the model without knowing its concrete
        // type.
        object viewModel;

        // Prepare Item
        try
        {
            // The await sits inside the try, so the catch below receives both an exception thrown
            // while starting the call and a task that faults later. The surrounding parentheses
            // only group the awaited expression and change nothing.
            viewModel = (
                            await this.GetAIDiagnosticsDetailsViewModelAsync(resourceName, applicationName)
                        );
        }
        catch (Exception ex)
        {
            // Any failure in the view-model call becomes HTTP 500 whose body is only ex.Message as
            // a string, not an ApiCollectionDto. The implicit conversion from ActionResult lets
            // this share the declared return type. Only this step is guarded: an exception while
            // building templates, the URL or the version below goes to the caller unhandled.
            return this.StatusCode(500, ex.Message);
        }

        // Prepare Response
        var apiCollectionResult = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                        [
                            // Add the Actual Item to the List
                            new ItemDto
                            {
                                // Adding the Model used for Rendering
                                Data = viewModel,
                            },
                        ],

                Template = this.GetTemplates([
                                    "_CommonScripts",
                                    "AI Diagnostics_Details"
                                ], supportsWizard: false),

                // Link to the current URL/Grid/Item
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),

                Version = FileVersionInfo.GetVersionInfo(
                    System.Reflection.Assembly.GetAssembly(this.GetType())!.Location
                ).FileVersion
            }
        };

        // Ok gives HTTP 200 with the collection as the body. Items always holds exactly one
        // ItemDto whose Data is the view model. The template list is _CommonScripts followed by
        // this category's _Details template, with supportsWizard set to false.
        return this.Ok(apiCollectionResult);
    }

    /// <summary>
    ///     API Management Service - API - Details
    /// </summary>
    /// <param name="resourceName">Name of resource</param>
    /// <param name="applicationName">Current Application (used for querying Azure systems for data)</param>
    /// <returns>Details for API Management Service - API as JSON.</returns>
    private async Task<ActionResult<ApiCollectionDto>> APIManagementServiceAPIDetails(
                    string resourceName
                    ,string applicationName)
    {
        // Follows the same fetch-then-wrap shape as the AI Diagnostics details, so a change to
        // that shape has to be repeated in each of these methods.
        object viewModel;

        // Prepare Item
        try
        {
            // The category is fixed by which view-model method is called, so resourceName and
            // applicationName are passed on unchanged. Nothing here checks them for null or empty
            // values first.
            viewModel = (
                            await this.GetAPIManagementServiceAPIDetailsViewModelAsync(resourceName, applicationName)
                        );
        }
        catch (Exception ex)
        {
            // Returning here, before any response field is built, means a failed lookup never
            // produces a collection with a missing or half-filled item.
            return this.StatusCode(500, ex.Message);
        }

        // Prepare Response
        var apiCollectionResult = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                        [
                            // Add the Actual Item to the List
                            new ItemDto
                            {
                                // Adding the Model used for Rendering
                                Data = viewModel,
                            },
                        ],

                Template = this.GetTemplates([
                                    "_CommonScripts",
                                    "API Management Service - API_Details"
                                ], supportsWizard: false),

                // Link to the current URL/Grid/Item
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),

                Version = FileVersionInfo.GetVersionInfo(
                    System.Reflection.Assembly.GetAssembly(this.GetType())!.Location
                ).FileVersion
            }
        };

        // The template name is the category text with _Details appended, keeping its spaces and
        // hyphens. For this category it is "API Management Service - API_Details", so whatever
        // GetTemplates looks up must match these exact strings character for character.
        return this.Ok(apiCollectionResult);
    }

    /// <summary>
    ///     API Management Service - Certificate - Details
    /// </summary>
    /// <param name="resourceName">Name of resource</param>
    /// <param name="applicationName">Current Application (used for querying Azure systems for data)</param>
    /// <returns>Details for API Management Service - Certificate as JSON.</returns>
    private async Task<ActionResult<ApiCollectionDto>> APIManagementServiceCertificateDetails(
                    string resourceName
                    ,string applicationName)
    {
        // Holds the certificate view model for the single response item. It stays unread if the
        // call below throws, because the catch returns first.
        object viewModel;

        // Prepare Item
        try
        {
            // Both arguments arrive exactly as the caller gave them. This method adds no category
            // name, because the method it calls already targets the certificate view.
            viewModel = (
                            await this.GetAPIManagementServiceCertificateDetailsViewModelAsync(resourceName, applicationName)
                        );
        }
        catch (Exception ex)
        {
            // The message text of whatever exception the view-model call raised is sent to the
            // client as the whole 500 body.
            return this.StatusCode(500, ex.Message);
        }

        // Prepare Response
        var apiCollectionResult = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                        [
                            // Add the Actual Item to the List
                            new ItemDto
                            {
                                // Adding the Model used for Rendering
                                Data = viewModel,
                            },
                        ],

                Template = this.GetTemplates([
                                    "_CommonScripts",
                                    "API Management Service - Certificate_Details"
                                ], supportsWizard: false),

                // Link to the current URL/Grid/Item
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),

                Version = FileVersionInfo.GetVersionInfo(
                    System.Reflection.Assembly.GetAssembly(this.GetType())!.Location
                ).FileVersion
            }
        };

        // Href is the full display URL of the incoming request, with scheme, host, path and query
        // string. A call ending in ?resourceName=x&applicationName=y is therefore echoed back with
        // those same query values as the collection's link.
        return this.Ok(apiCollectionResult);
    }

    /// <summary>
    ///     API Management Service - Logger - Details
    /// </summary>
    /// <param name="resourceName">Name of resource</param>
    /// <param name="applicationName">Current Application (used for querying Azure systems for data)</param>
    /// <returns>Details for API Management Service - Logger as JSON.</returns>
    private async Task<ActionResult<ApiCollectionDto>> APIManagementServiceLoggerDetails(
                    string resourceName
                    ,string applicationName)
    {
        // Same shape as the other Details methods. The only differences are the awaited view-model
        // method and the second template name.
        object viewModel;

        // Prepare Item
        try
        {
            // The awaited result becomes the item's Data as is. No mapping or null check happens
            // between the call and the response, so a null model would be sent as a null Data.
            viewModel = (
                            await this.GetAPIManagementServiceLoggerDetailsViewModelAsync(resourceName, applicationName)
                        );
        }
        catch (Exception ex)
        {
            // The status code is the literal 500 for every exception type, so a missing resource
            // and a server fault look the same to the client apart from the message.
            return this.StatusCode(500, ex.Message);
        }

        // Prepare Response
        var apiCollectionResult = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                        [
                            // Add the Actual Item to the List
                            new ItemDto
                            {
                                // Adding the Model used for Rendering
                                Data = viewModel,
                            },
                        ],

                Template = this.GetTemplates([
                                    "_CommonScripts",
                                    "API Management Service - Logger_Details"
                                ], supportsWizard: false),

                // Link to the current URL/Grid/Item
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),

                Version = FileVersionInfo.GetVersionInfo(
                    System.Reflection.Assembly.GetAssembly(this.GetType())!.Location
                ).FileVersion
            }
        };

        // Version is read from the file of the assembly that holds this.GetType(), the runtime
        // type. Since the class is abstract, that is the derived controller's assembly, which may
        // not be the one that declares this method. The file version is read again on every call.
        return this.Ok(apiCollectionResult);
    }

    /// <summary>
    ///     API Management Service - Details
    /// </summary>
    /// <param name="resourceName">Name of resource</param>
    /// <param name="applicationName">Current Application (used for querying Azure systems for data)</param>
    /// <returns>Details for API Management Service as JSON.</returns>
    private async Task<ActionResult<ApiCollectionDto>> APIManagementServiceDetails(
                    string resourceName
                    ,string applicationName)
    {
        // This is the service-level view. It is separate from the API, Certificate and Logger
        // views above, which have their own methods and templates.
        object viewModel;

        // Prepare Item
        try
        {
            // Exact naming matters here: this call and the template "API Management
            // Service_Details" belong to the parent service, not to its sub-items whose names
            // share the same prefix.
            viewModel = (
                            await this.GetAPIManagementServiceDetailsViewModelAsync(resourceName, applicationName)
                        );
        }
        catch (Exception ex)
        {
            // Same failure rule: HTTP 500 with the exception message, and no templates or version
            // are computed.
            return this.StatusCode(500, ex.Message);
        }

        // Prepare Response
        var apiCollectionResult = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                        [
                            // Add the Actual Item to the List
                            new ItemDto
                            {
                                // Adding the Model used for Rendering
                                Data = viewModel,
                            },
                        ],

                Template = this.GetTemplates([
                                    "_CommonScripts",
                                    "API Management Service_Details"
                                ], supportsWizard: false),

                // Link to the current URL/Grid/Item
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),

                Version = FileVersionInfo.GetVersionInfo(
                    System.Reflection.Assembly.GetAssembly(this.GetType())!.Location
                ).FileVersion
            }
        };

        // The returned collection carries one item, two template names, the request URL and the
        // file version. Callers that render it rely on Items having exactly this one entry.
        return this.Ok(apiCollectionResult);
    }

    /// <summary>
    ///     App Registration - Details
    /// </summary>
    /// <param name="resourceName">Name of resource</param>
    /// <param name="applicationName">Current Application (used for querying Azure systems for data)</param>
    /// <returns>Details for App Registration as JSON.</returns>
    private async Task<ActionResult<ApiCollectionDto>> AppRegistrationDetails(
                    string resourceName
                    ,string applicationName)
    {
        // Holds the app registration view model. Its type is known only to the awaited method and
        // to the template that renders it.
        object viewModel;

        // Prepare Item
        try
        {
            // resourceName and applicationName are forwarded in the same order as in every other
            // Details method, and no other input is used.
            viewModel = (
                            await this.GetAppRegistrationDetailsViewModelAsync(resourceName, applicationName)
                        );
        }
        catch (Exception ex)
        {
            // An exception from the app registration lookup stops the method here. The response
            // then carries no item and no template list, only the status and the message.
            return this.StatusCode(500, ex.Message);
        }

        // Prepare Response
        var apiCollectionResult = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                        [
                            // Add the Actual Item to the List
                            new ItemDto
                            {
                                // Adding the Model used for Rendering
                                Data = viewModel,
                            },
                        ],

                Template = this.GetTemplates([
                                    "_CommonScripts",
                                    "App Registration_Details"
                                ], supportsWizard: false),

                // Link to the current URL/Grid/Item
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),

                Version = FileVersionInfo.GetVersionInfo(
                    System.Reflection.Assembly.GetAssembly(this.GetType())!.Location
                ).FileVersion
            }
        };

        // Mirrors the other Details methods: the first template is always _CommonScripts, and the
        // second is "App Registration_Details", built from the category text plus _Details.
        return this.Ok(apiCollectionResult);
    }
}
