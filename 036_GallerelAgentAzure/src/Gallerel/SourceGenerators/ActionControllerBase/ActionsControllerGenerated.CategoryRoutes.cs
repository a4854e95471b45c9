/*
 * Routes category-based Azure resource actions to per-category handlers, and builds the detail
 * responses for a set of resource categories. The History, ManageFunctionKeys and List GET
 * endpoints take the category from the query, and Save takes it from the request body; each
 * switches on that string to a category-specific method. The Details methods share one flow: await
 * a category-specific view-model getter, wrap the result as the single item of an ApiCollectionDto
 * with templates, the request URL and the assembly file version, and return 200. If the getter
 * throws, they return 500 with the exception message. Each Save...DetailsAsync virtual throws
 * NotImplementedException unless a derived controller overrides it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Dtos.Actions;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace Gallerel.SourceGenerators.ActionControllerBase
{
public abstract partial class ActionsControllerGenerated : Gallerel.Libraries.Agent.Controllers.ActionsControllerBase
{

/// <summary>
/// Binds all four pagination parameter objects on every request, but each call passes at most the
/// one that matches the category. For example, "Function" receives fhpaginationparameters and the
/// other three are ignored.
/// </summary>
[Route("History")]
[HttpGet]
public async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> History(string resourceName, string categoryName, string applicationName
    , DFPaginationParameters dfpaginationparameters
    , FHPaginationParameters fhpaginationparameters
    , WJCPaginationParameters wjcpaginationparameters
    , WJTPaginationParameters wjtpaginationparameters)
{
// A C# string switch uses exact, case-sensitive matching. "function" does not match "Function",
// and a null category matches no case, so both fall through to the throw below.
switch (categoryName)
{
// The failed-run categories are called without any pagination object, unlike their plain "Data
// Factory Pipeline" and "Function" counterparts below.
case "Data Factory Pipeline - Failed Run":
             return await DataFactoryPipelineFailedRunHistory (resourceName, applicationName);            
case "Data Factory Pipeline":
             return await DataFactoryPipelineHistory (resourceName, applicationName, dfpaginationparameters);            
case "Function - Failed Execution":
             return await FunctionFailedExecutionHistory (resourceName, applicationName);            
case "Function":
             return await FunctionHistory (resourceName, applicationName, fhpaginationparameters);            
case "Web Job - Continuous":
             return await WebJobContinuousHistory (resourceName, applicationName, wjcpaginationparameters);            
case "Web Job - Triggered":
             return await WebJobTriggeredHistory (resourceName, applicationName, wjtpaginationparameters);            
}

// Nothing in this method catches this exception. An unknown category is not turned into a
// status-code result here, unlike the Details methods, which return StatusCode(500) themselves.
throw new Exception($"Category '{categoryName}' not found");
}

/// <summary>
/// "Function" is the only category this endpoint accepts. Any other value, including null, reaches
/// the throw.
/// </summary>
[Route("ManageFunctionKeys")]
[HttpGet]
public async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> ManageFunctionKeys(string resourceName, string categoryName, string applicationName)
{
switch (categoryName)
{
case "Function":
             return await FunctionManageFunctionKeys (resourceName, applicationName);            
}

throw new Exception($"Category '{categoryName}' not found");
}

/// <summary>
/// Only the file share and queue categories receive a pagination object. "Storage - Blob Container"
/// is listed with no paging parameter of its own.
/// </summary>
[Route("List")]
[HttpGet]
public async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> List(string resourceName, string categoryName, string applicationName
    , StorageFileSharePaginationParameters storagefilesharepaginationparameters
    , StorageQueuePaginationParameters storagequeuepaginationparameters)
{
// The pagination parameters are passed unchanged. Any defaults or validation for them must come
// from their own types or from the called handlers.
switch (categoryName)
{
case "Storage - Blob Container":
             return await StorageBlobContainerList (resourceName, applicationName);            
case "Storage - File Share":
             return await StorageFileShareList (resourceName, applicationName, storagefilesharepaginationparameters);            
case "Storage - Queue":
             return await StorageQueueList (resourceName, applicationName, storagequeuepaginationparameters);            
}

throw new Exception($"Category '{categoryName}' not found");
}

/// <summary>
/// Unlike the GET routes, the category travels inside the posted ActionPostRequestDto, and the
/// whole DTO is handed to the matching Save method.
/// </summary>
[Route("Save")]
[HttpPost]
public async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> Save([FromBody] ActionPostRequestDto data)
{
// If model binding leaves data null, reading CategoryName throws before any case is tried. Case
// order carries no meaning, because each label must match exactly. "API Management Service - API"
// never reaches "API Management Service", even though one is a prefix of the other.
switch (data.CategoryName)
{
// Every case calls a method named "Save" plus the category with spaces and dashes removed. "Cosmos
// DB - Container" maps to SaveCosmosDBContainer, so a new category needs both a label here and a
// matching method.
case "AI Diagnostics":
             return await SaveAIDiagnostics (data);            
case "API Management Service - API":
             return await SaveAPIManagementServiceAPI (data);            
case "API Management Service - Certificate":
             return await SaveAPIManagementServiceCertificate (data);            
case "API Management Service - Logger":
             return await SaveAPIManagementServiceLogger (data);            
case "API Management Service":
             return await SaveAPIManagementService (data);            
case "App Registration":
             return await SaveAppRegistration (data);            
case "Application Insights":
             return await SaveApplicationInsights (data);            
case "Azure Subscription":
             return await SaveAzureSubscription (data);            
case "Certificate":
             return await SaveCertificate (data);            
case "Container App - Environment":
             return await SaveContainerAppEnvironment (data);            
case "Container App":
             return await SaveContainerApp (data);            
case "Cosmos DB - Container":
             return await SaveCosmosDBContainer (data);            
case "Cosmos DB - Script":
             return await SaveCosmosDBScript (data);            
case "Cosmos DB":
             return await SaveCosmosDB (data);            
case "Data Factory Pipeline - Failed Run":
             return await SaveDataFactoryPipelineFailedRun (data);            
case "Data Factory Pipeline":
             return await SaveDataFactoryPipeline (data);            
case "Data Factory":
             return await SaveDataFactory (data);            
case "Event Grid Topic Subscription":
             return await SaveEventGridTopicSubscription (data);            
case "Event Grid Topic":
             return await SaveEventGridTopic (data);            
case "Event Hub - Namespace":
             return await SaveEventHubNamespace (data);            
case "Event Hub":
             return await SaveEventHub (data);            
case "Function - Failed Execution":
             return await SaveFunctionFailedExecution (data);            
case "Function":
             return await SaveFunction (data);            
case "Key Vault":
             return await SaveKeyVault (data);            
case "Resource Group":
             return await SaveResourceGroup (data);            
case "Storage - Blob Container":
             return await SaveStorageBlobContainer (data);            
case "Storage - File Share":
             return await SaveStorageFileShare (data);            
case "Storage - Queue":
             return await SaveStorageQueue (data);            
case "Storage Account":
             return await SaveStorageAccount (data);            
case "Web Job - Continuous":
             return await SaveWebJobContinuous (data);            
case "Web Job - Triggered":
             return await SaveWebJobTriggered (data);            
case "Web Site - Function App":
             return await SaveWebSiteFunctionApp (data);            
case "Web Site - Web App":
             return await SaveWebSiteWebApp (data);
}

// The error message echoes the raw CategoryName, which may be null or empty. Interpolation prints
// those as an empty pair of quotes.
throw new Exception($"Category '{data.CategoryName}' not found");
}

/// <summary>
/// Returns the detail view for one AI Diagnostics resource, identified by resourceName within
/// applicationName. The other Details methods below repeat this shape and differ only in the getter
/// and the template name.
/// </summary>
private async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> AIDiagnosticsDetails(string resourceName, string applicationName)
{

           // Declared outside the try block so that the value assigned inside it stays in scope
           // for building the response afterwards.
           object viewModel;

           try
           {
               // The await sits inside the try, so a task that faults asynchronously is caught
               // here, as well as a synchronous throw from the getter.
               viewModel = await GetAIDiagnosticsDetailsViewModelAsync (resourceName, applicationName);
           }
           catch (Exception ex)
           {
               // Every exception type becomes a 500 carrying only the message string. The body is
               // that string, not an ApiCollectionDto, so clients must handle two response shapes.
               return StatusCode(500, ex.Message);
           }

           // Passed to GetTemplates as false, so this response asks for templates without helpers.
           var getHelpers = false;

           // The template list always starts with "_CommonScripts", then the category name plus
           // "_Details", here "AI Diagnostics_Details". Href is the full display URL of the
           // current request, including its query string. Version is read from the file version of
           // the assembly that defines the runtime type, so a derived controller in another
           // assembly reports that assembly's version.
           var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
           {
               Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto
               {
                   Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>()
                   {
                       new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto()
                       {
                           // The view model is stored as an untyped object. Its shape in the
                           // response depends on how the serializer renders the runtime type
                           // returned by the getter.
                           Data = viewModel
                       },
                   },
                   Template = GetTemplates(["_CommonScripts", "AI Diagnostics_Details"], getHelpers),
                   Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                   Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
               }
           };

           // Wraps the collection in a 200 OK result. A successful getter therefore always yields
           // exactly one item.
           return Ok (response);
}

/// <summary>
/// The default implementation throws NotImplementedException, using the method's own name as the
/// message. A derived controller must override it before any caller relies on saving AI Diagnostics
/// details.
/// </summary>
protected virtual Task<object> SaveAIDiagnosticsDetailsAsync(ActionPostRequestDto data)
{
           throw new NotImplementedException(nameof(SaveAIDiagnosticsDetailsAsync));
}

/// <summary>
/// Same flow as AIDiagnosticsDetails, but for an API Management Service API. It uses its own
/// view-model getter and the "API Management Service - API_Details" template.
/// </summary>
private async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> APIManagementServiceAPIDetails(string resourceName, string applicationName)
{

           object viewModel;

           try
           {
               viewModel = await GetAPIManagementServiceAPIDetailsViewModelAsync (resourceName, applicationName);
           }
           catch (Exception ex)
           {
               // Failures from GetAPIManagementServiceAPIDetailsViewModelAsync surface only as a
               // 500 with the message text.
               return StatusCode(500, ex.Message);
           }

           var getHelpers = false;

           var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
           {
               Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto
               {
                   Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>()
                   {
                       new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto()
                       {
                           Data = viewModel
                       },
                   },
                   Template = GetTemplates(["_CommonScripts", "API Management Service - API_Details"], getHelpers),
                   Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                   Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
               }
           };

           return Ok (response);
}

/// <summary>
/// Throws NotImplementedException unless a derived controller overrides it.
/// </summary>
protected virtual Task<object> SaveAPIManagementServiceAPIDetailsAsync(ActionPostRequestDto data)
{
           throw new NotImplementedException(nameof(SaveAPIManagementServiceAPIDetailsAsync));
}

/// <summary>
/// Builds the API Management Service certificate detail response. The template name keeps the
/// category's spaces and dash, "API Management Service - Certificate_Details", so template lookup
/// must use that exact string.
/// </summary>
private async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> APIManagementServiceCertificateDetails(string resourceName, string applicationName)
{

           object viewModel;

           try
           {
               viewModel = await GetAPIManagementServiceCertificateDetailsViewModelAsync (resourceName, applicationName);
           }
           catch (Exception ex)
           {
               // Any exception thrown while loading the certificate view model ends the request
               // here with status 500.
               return StatusCode(500, ex.Message);
           }

           var getHelpers = false;

           var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
           {
               Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto
               {
                   Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>()
                   {
                       new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto()
                       {
                           Data = viewModel
                       },
                   },
                   Template = GetTemplates(["_CommonScripts", "API Management Service - Certificate_Details"], getHelpers),
                   Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                   Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
               }
           };

           return Ok (response);
}

/// <summary>
/// Default body throws NotImplementedException. Override it to support saving certificate details.
/// </summary>
protected virtual Task<object> SaveAPIManagementServiceCertificateDetailsAsync(ActionPostRequestDto data)
{
           throw new NotImplementedException(nameof(SaveAPIManagementServiceCertificateDetailsAsync));
}

/// <summary>
/// Detail response for an API Management Service logger, following the shared Details flow with the
/// "API Management Service - Logger_Details" template.
/// </summary>
private async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> APIManagementServiceLoggerDetails(string resourceName, string applicationName)
{

           object viewModel;

           try
           {
               viewModel = await GetAPIManagementServiceLoggerDetailsViewModelAsync (resourceName, applicationName);
           }
           catch (Exception ex)
           {
               return StatusCode(500, ex.Message);
           }

           var getHelpers = false;

           var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
           {
               Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto
               {
                   Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>()
                   {
                       new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto()
                       {
                           Data = viewModel
                       },
                   },
                   Template = GetTemplates(["_CommonScripts", "API Management Service - Logger_Details"], getHelpers),
                   Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                   Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
               }
           };

           return Ok (response);
}

/// <summary>
/// Throws NotImplementedException with its own name unless a derived controller overrides it.
/// </summary>
protected virtual Task<object> SaveAPIManagementServiceLoggerDetailsAsync(ActionPostRequestDto data)
{
           throw new NotImplementedException(nameof(SaveAPIManagementServiceLoggerDetailsAsync));
}

/// <summary>
/// Detail response for the API Management Service itself. Its template "API Management
/// Service_Details" has no dash part, which keeps it distinct from the three sub-resource templates
/// above.
/// </summary>
private async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> APIManagementServiceDetails(string resourceName, string applicationName)
{

           object viewModel;

           try
           {
               viewModel = await GetAPIManagementServiceDetailsViewModelAsync (resourceName, applicationName);
           }
           catch (Exception ex)
           {
               return StatusCode(500, ex.Message);
           }

           var getHelpers = false;

           var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
           {
               Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto
               {
                   Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>()
                   {
                       new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto()
                       {
                           Data = viewModel
                       },
                   },
                   Template = GetTemplates(["_CommonScripts", "API Management Service_Details"], getHelpers),
                   Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                   Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
               }
           };

           return Ok (response);
}

/// <summary>
/// The default throws NotImplementedException. A derived controller supplies the real save logic.
/// </summary>
protected virtual Task<object> SaveAPIManagementServiceDetailsAsync(ActionPostRequestDto data)
{
           throw new NotImplementedException(nameof(SaveAPIManagementServiceDetailsAsync));
}

/// <summary>
/// Detail response for an App Registration, using GetAppRegistrationDetailsViewModelAsync and the
/// "App Registration_Details" template.
/// </summary>
private async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> AppRegistrationDetails(string resourceName, string applicationName)
{

           object viewModel;

           try
           {
               viewModel = await GetAppRegistrationDetailsViewModelAsync (resourceName, applicationName);
           }
           catch (Exception ex)
           {
               // Turns any exception from the App Registration getter into a 500 whose body is the
               // message string.
               return StatusCode(500, ex.Message);
           }

           var getHelpers = false;

           var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
           {
               Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto
               {
                   Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>()
                   {
                       new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto()
                       {
                           Data = viewModel
                       },
                   },
                   Template = GetTemplates(["_CommonScripts", "App Registration_Details"], getHelpers),
                   Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                   Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
               }
           };

           return Ok (response);
}

/// <summary>
/// Throws NotImplementedException until a derived controller overrides it.
/// </summary>
protected virtual Task<object> SaveAppRegistrationDetailsAsync(ActionPostRequestDto data)
{
           throw new NotImplementedException(nameof(SaveAppRegistrationDetailsAsync));
}

/// <summary>
/// Detail response for Application Insights, with the "Application Insights_Details" template
/// alongside "_CommonScripts".
/// </summary>
private async Task<ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> ApplicationInsightsDetails(string resourceName, string applicationName)
{

           object viewModel;

           try
           {
               viewModel = await GetApplicationInsightsDetailsViewModelAsync (resourceName, applicationName);
           }
           catch (Exception ex)
           {
               // Exceptions from the Application Insights getter are reported as a 500 carrying
               // only the message text.
               return StatusCode(500, ex.Message);
           }

           var getHelpers = false;

           var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
           {
               Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto
               {
                   Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>()
                   {
                       new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto()
                       {
                           Data = viewModel
                       },
                   },
                   Template = GetTemplates(["_CommonScripts", "Application Insights_Details"], getHelpers),
                   Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                   Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
               }
           };

           // Returns 200 with the single-item collection built above.
           return Ok (response);
}

/// <summary>
/// Like every Save...DetailsAsync here, the default implementation throws NotImplementedException
/// carrying its own method name.
/// </summary>
protected virtual Task<object> SaveApplicationInsightsDetailsAsync(ActionPostRequestDto data)
{
           throw new NotImplementedException(nameof(SaveApplicationInsightsDetailsAsync));
}

}
}
