/*
 * Builds the JSON responses for a set of resource edit views and one API test view, one private
 * method per view, each following the same path. Each method first awaits the matching view-model
 * provider with the resource and application names. If that call throws, the method returns HTTP
 * 500 with only the exception message as the body. Otherwise it wraps the view model as the single
 * item of a collection, together with the templates from the base class, the current request URL
 * and the assembly file version, and returns it with 200.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;

namespace Gallerel.SourceGenerators.ActionControllerBase
{
    public abstract partial class ActionsControllerGenerated : ActionsControllerBase
    {
        /// <summary>
        /// Loads the Application Insights edit view model for the named resource within the named
        /// application. The two names are passed through unchanged, so any checks on them are left
        /// to the provider.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> ApplicationInsightsEdit(string resourceName, string applicationName)
        {
            // Declared outside the try so that the value assigned inside is still in scope when
            // the response is built below.
            object viewModel;

            try
            {
                // Only this call is guarded. An exception raised by the provider, whether thrown
                // directly or surfaced when its task is awaited, goes to the catch. Exceptions
                // raised while building the response further down propagate to the caller.
                viewModel = await GetApplicationInsightsEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                // The body is the bare exception message, not an ApiCollectionDto, so on status
                // 500 clients receive a different shape than on success.
                return StatusCode(500, ex.Message);
            }

            // Items always holds exactly one entry: the view model. The template list puts the
            // shared "_CommonScripts" first and the view's own template last, and is handed to
            // GetTemplates in that order.
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Application Insights_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            // Ok wraps the collection in a 200 result; ActionResult<ApiCollectionDto> accepts it
            // through its implicit conversion.
            return Ok(result);
        }

        /// <summary>
        /// Follows the same flow as ApplicationInsightsEdit; only the provider call and the final
        /// template name differ.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> CertificateEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                // A provider that returns null is not treated as an error here; null simply
                // becomes the Data of the single item.
                viewModel = await GetCertificateEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            // Href is rebuilt from the scheme, host, path base, path and query string of the
            // current request through GetDisplayUrl, so the collection points back at the exact
            // URL that was called.
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Certificate_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves the edit view for a Cosmos DB script. It shares the Cosmos DB naming prefix with
        /// CosmosDBEdit below but calls a separate provider and requests a separate template.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> CosmosDBScriptEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                viewModel = await GetCosmosDBScriptEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                // The HTTP status code is the literal 500 for every failure, so a resource that is
                // missing and a provider that crashes look the same to the client.
                return StatusCode(500, ex.Message);
            }

            // Version comes from the file version resource of the assembly that defines GetType(),
            // the runtime type. For a derived controller, that is the subclass's assembly, not
            // necessarily the assembly of this base.
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Cosmos DB - Script_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves the Cosmos DB edit view; the flow matches the methods above.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> CosmosDBEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                // The view model is typed as object here, so its shape is set entirely by the
                // provider and passed on to serialization as is.
                viewModel = await GetCosmosDBEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Cosmos DB_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves the Data Factory pipeline edit view. This is the only method in this set that
        /// requests more than two templates.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> DataFactoryPipelineEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                viewModel = await GetDataFactoryPipelineEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            // Five template names are passed in this order: the shared scripts, three names
            // starting with "#", and then the view template. Reordering the list changes the order
            // in which they are handed to GetTemplates.
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "#DataFactoryScripts", "#DataFactoryHeader", "#DataFactoryPipelineHeader", "Data Factory Pipeline_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves the Event Hub edit view with the same one-item collection shape.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> EventHubEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                viewModel = await GetEventHubEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            // The template name contains a space, "Event Hub_Edit", and is passed to GetTemplates
            // exactly as written.
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Event Hub_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves the Function edit view; errors and success are handled exactly as in
        /// ApplicationInsightsEdit.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> FunctionEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                viewModel = await GetFunctionEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            // The version lookup and the URL parse are repeated on every request rather than
            // cached.
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Function_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves the Key Vault edit view.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> KeyVaultEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                // Waits for the provider before anything else runs; nothing in the response is
                // built until the view model is available.
                viewModel = await GetKeyVaultEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Key Vault_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves the edit view for a blob container within a storage account.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> StorageBlobContainerEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                viewModel = await GetStorageBlobContainerEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            // The template name "Storage - Blob Container_Edit" keeps its spaces and hyphen as
            // literal characters.
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Storage - Blob Container_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves the storage file share edit view.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> StorageFileShareEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                viewModel = await GetStorageFileShareEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            // Only the second template name and the provider differ from the blob container method
            // above.
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Storage - File Share_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves the storage queue edit view.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> StorageQueueEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                // If this throws, only ex.Message reaches the client; the exception type and stack
                // trace are not included in the response.
                viewModel = await GetStorageQueueEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Storage - Queue_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves the edit view for a triggered web job.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> WebJobTriggeredEdit(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                viewModel = await GetWebJobTriggeredEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            // The single item's Data is the web job view model returned above.
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "Web Job - Triggered_Edit" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            return Ok(result);
        }

        /// <summary>
        /// Serves a test view rather than an edit view, but builds its response exactly the same
        /// way.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> APIManagementServiceAPITest(string resourceName, string applicationName)
        {
            object viewModel;

            try
            {
                // Calls the API Management test provider; its name ends in Test rather than Edit,
                // matching the "_Test" suffix of the template below.
                viewModel = await GetAPIManagementServiceAPITestViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

            // The shared scripts come first, followed by "API Management Service - API_Test", the
            // only template name here that does not end in "_Edit".
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new ItemDto { Data = viewModel } },
                    Template = base.GetTemplates(new List<string> { "_CommonScripts", "API Management Service - API_Test" }, false),
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            // Returns 200 with the single-item collection, just as the edit methods do.
            return Ok(result);
        }
    }
}
