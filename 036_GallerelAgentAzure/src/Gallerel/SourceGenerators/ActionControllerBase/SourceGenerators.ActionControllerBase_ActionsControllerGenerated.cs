/*
 * Serves read-only detail views of cloud resources by turning one loaded view model into a
 * single-item collection response. Each private view method awaits its matching
 * Get...ViewModelAsync call with the route values it was given. Any exception from that call ends
 * the request at once with status 500 and the exception message as the body. On success the model
 * becomes the only item, paired with an ordered list of template names, the absolute request
 * address and the file version of the assembly holding the concrete controller type, and is
 * returned with status 200. Every view also has a protected virtual save hook that throws
 * NotImplementedException unless a derived controller overrides it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;

namespace Gallerel.SourceGenerators.ActionControllerBase;

public abstract partial class ActionsControllerGenerated : ActionsControllerBase
{
    /// <summary>
    /// Loads and wraps the application telemetry detail view. Both strings are passed to the loader
    /// unchanged, and this method checks neither of them for null or empty.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> ApplicationInsightsDetails(string resourceName, string applicationName)
    {
        // Typed as object so any view-model type the loader returns can go into the item without a
        // cast. It is assigned only inside the try, and the catch always returns, so it is
        // definitely assigned after that block.
        object model;

        // Only the model load is guarded. Failures while building the response below (template
        // lookup, Uri parsing, version lookup) are not caught here and propagate out of the
        // method.
        try
        {
            model = await GetApplicationInsightsDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Every exception type maps to 500, and ex.Message is sent to the client as the body.
            // For example, a loader that throws with the message "not found" produces status 500
            // with body "not found", not 404.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        // Passed to GetTemplates together with the names. Every view in this class passes false.
        bool isEditable = false;

        // The response holds exactly one item. Template names are listed in order, with the shared
        // scripts entry first and then the view's own template. Href is parsed from the display
        // form of the full request address. Version is the file version of the assembly that
        // contains GetType(), which is the concrete derived controller, so a subclass defined in
        // another assembly reports its own version.
        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        // The model is stored as returned, so its shape decides what the templates
                        // receive.
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Application Insights_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        // Reached only when the load succeeded and the response was built without throwing.
        return Ok(dto);
    }
    /// <summary>
    /// Save hook for the telemetry view. The base implementation throws NotImplementedException
    /// with the method name as the message, so a derived controller must override it before
    /// anything calls it.
    /// </summary>
    protected virtual Task<object> SaveApplicationInsightsDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveApplicationInsightsDetailsAsync)}");
    }
    /// <summary>
    /// Follows the same load, catch and wrap steps as the telemetry view, using the subscription
    /// loader and the subscription detail template.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> AzureSubscriptionDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetAzureSubscriptionDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Any failure in the subscription loader becomes status 500 with the exception message
            // as the body.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Azure Subscription_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Base behaviour throws NotImplementedException naming this method. Overriding it is the only
    /// way to accept saved subscription data.
    /// </summary>
    protected virtual Task<object> SaveAzureSubscriptionDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveAzureSubscriptionDetailsAsync)}");
    }
    /// <summary>
    /// Certificate detail view. It builds the same one-item response, with the shared scripts
    /// template followed by the certificate detail template.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> CertificateDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetCertificateDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // A loader exception is reported as status 500 with its message as the body. No
            // partial response is built.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Certificate_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException with this method's name unless overridden.
    /// </summary>
    protected virtual Task<object> SaveCertificateDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveCertificateDetailsAsync)}");
    }
    /// <summary>
    /// Container app environment view. The template name contains spaces and a hyphen, and it is
    /// passed to GetTemplates exactly as written.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> ContainerAppEnvironmentDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetContainerAppEnvironmentDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Status 500 carrying the loader's exception message.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Container App - Environment_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException with this method's name unless a derived controller overrides
    /// it.
    /// </summary>
    protected virtual Task<object> SaveContainerAppEnvironmentDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveContainerAppEnvironmentDetailsAsync)}");
    }
    /// <summary>
    /// Container app detail view. It has the same structure as the environment view but uses a
    /// different loader and template.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> ContainerAppDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetContainerAppDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Loader failure becomes status 500 with the exception message as the body.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Container App_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException naming this method unless overridden.
    /// </summary>
    protected virtual Task<object> SaveContainerAppDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveContainerAppDetailsAsync)}");
    }
    /// <summary>
    /// The only view that takes a third argument. The pagination parameters object goes to the
    /// loader unchanged, and this method neither reads it nor checks it for null.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBContainerDetails(string resourceName, string applicationName, CosmosContainerDetailsPaginationParameters cosmosContainerDetailsPaginationParameters)
    {
        object model;

        try
        {
            // The pagination object is forwarded as received, so paging affects only what the
            // loader puts into the model. The response's template list and version do not depend
            // on it.
            model = await GetCosmosDBContainerDetailsViewModelAsync(resourceName, applicationName, cosmosContainerDetailsPaginationParameters);
        }
        catch (Exception ex)
        {
            // Errors from the paged load are reported like the others: status 500 with the
            // exception message as the body.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Cosmos DB - Container_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException with this method's name unless a derived controller overrides
    /// it.
    /// </summary>
    protected virtual Task<object> SaveCosmosDBContainerDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveCosmosDBContainerDetailsAsync)}");
    }
    /// <summary>
    /// Document database script view. It has the same load, catch and wrap steps, with the script
    /// detail template after the shared scripts.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBScriptDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetCosmosDBScriptDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Status 500 with the loader's exception message.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Cosmos DB - Script_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException naming this method unless overridden.
    /// </summary>
    protected virtual Task<object> SaveCosmosDBScriptDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveCosmosDBScriptDetailsAsync)}");
    }
    /// <summary>
    /// Document database account view. It uses the same steps as the container and script views but
    /// takes no pagination argument.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetCosmosDBDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Loader failure maps to status 500 with its message as the body.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Cosmos DB_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException with this method's name unless overridden.
    /// </summary>
    protected virtual Task<object> SaveCosmosDBDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveCosmosDBDetailsAsync)}");
    }
    /// <summary>
    /// Data pipeline view. It differs from the others by passing six template names: the shared
    /// scripts, then five '#'-prefixed names in the order scripts, factory header, pipeline header,
    /// pipeline details, pipeline footer. GetTemplates receives that order unchanged, so reordering
    /// the array changes what is handed on.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> DataFactoryPipelineDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetDataFactoryPipelineDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Status 500 with the loader's exception message. The six-template list is never
            // requested in that case.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","#DataFactoryScripts","#DataFactoryHeader","#DataFactoryPipelineHeader","#DataFactoryPipelineDetails","#DataFactoryPipelineFooter"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException naming this method unless a derived controller overrides it.
    /// </summary>
    protected virtual Task<object> SaveDataFactoryPipelineDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveDataFactoryPipelineDetailsAsync)}");
    }
    /// <summary>
    /// Data factory view. It reuses two of the pipeline view's '#'-prefixed names but lists the
    /// header before the scripts, the reverse of the pipeline view. It ends with a plain view
    /// template rather than a '#'-prefixed one.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> DataFactoryDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetDataFactoryDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Loader failure becomes status 500 with the exception message as the body.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","#DataFactoryHeader","#DataFactoryScripts","Data Factory_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException with this method's name unless overridden.
    /// </summary>
    protected virtual Task<object> SaveDataFactoryDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveDataFactoryDetailsAsync)}");
    }
    /// <summary>
    /// Event topic subscription view. It uses the same single-item response with the shared scripts
    /// template followed by the subscription detail template.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> EventGridTopicSubscriptionDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetEventGridTopicSubscriptionDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Status 500 carrying the loader's exception message.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Event Grid Topic Subscription_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException naming this method unless a derived controller overrides it.
    /// </summary>
    protected virtual Task<object> SaveEventGridTopicSubscriptionDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveEventGridTopicSubscriptionDetailsAsync)}");
    }
    /// <summary>
    /// Event topic view. It uses the same steps as the topic subscription view with its own loader
    /// and template.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> EventGridTopicDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetEventGridTopicDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Any loader exception becomes status 500 with its message as the body.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Event Grid Topic_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException with this method's name unless overridden.
    /// </summary>
    protected virtual Task<object> SaveEventGridTopicDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveEventGridTopicDetailsAsync)}");
    }
    /// <summary>
    /// Event hub namespace view. It uses the same load, catch and wrap steps, with the namespace
    /// detail template after the shared scripts.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> EventHubNamespaceDetails(string resourceName, string applicationName)
    {
        object model;

        try
        {
            model = await GetEventHubNamespaceDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Status 500 with the loader's exception message. No response body is built.
            return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
        }

        bool isEditable = false;

        var dto = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto()
                    {
                        Data = model
                    }
                ],
                Template = GetTemplates(["_CommonScripts","Event Hub - Namespace_Details"], isEditable),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        return Ok(dto);
    }
    /// <summary>
    /// Throws NotImplementedException naming this method unless a derived controller overrides it.
    /// </summary>
    protected virtual Task<object> SaveEventHubNamespaceDetailsAsync(ActionPostRequestDto data)
    {
        throw new NotImplementedException($"{nameof(SaveEventHubNamespaceDetailsAsync)}");
    }
}
