/*
 * Turns view-model data for a series of resource views into a single hypermedia collection
 * response, each view with its own ordered list of page templates. Every private view method
 * awaits its matching Get...ViewModelAsync call with the resource and application names and wraps
 * whatever object comes back as the only item of an ApiCollectionDto. It then attaches templates
 * from GetTemplates, the current request URL and the file version of the concrete controller's
 * assembly, and returns 200. Any exception from the view-model call ends the request early with
 * status 500 and the exception message. Each view also has a virtual Save...Async hook that throws
 * NotImplementedException until a subclass overrides it, so saving stays off per view by default.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;

namespace Gallerel.SourceGenerators.ActionControllerBase;

public abstract partial class ActionsControllerGenerated : ActionsControllerBase
{
    /// <summary>
    /// View: Get Storage Queue_Edit in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> StorageQueueEdit(string resourceName, string applicationName)
    {
        // Declared without a value; the compiler accepts its later use because the catch block
        // always returns, so it is assigned whenever the response-building code is reached.
        object viewModelData;

        // Only the view-model call is guarded; exceptions while building the response below, such
        // as from the Uri constructor or the version lookup, are not caught here and leave the
        // method.
        try
        {
            // The result is typed as object, so any shape the implementation returns, including
            // null, is placed in the response item as-is without inspection.
            object json = await GetStorageQueueEditViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            // Only the exception's Message string is returned with status 500; the client gets no
            // collection, no templates and no Href for this view.
            return StatusCode(500, ex.Message);
        }

        // Passed to GetTemplates below; every view in this class sets it to false, so changing it
        // here affects only the storage queue edit view.
        var includeTinyBootstrap = false;

        // The collection always holds exactly one item, so the view model is always at index 0 of
        // Items whatever the implementation returns.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Storage Queue_Edit: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
    {
        Data = viewModelData // Data can be anything from the implementation.
    },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "Storage - Queue_Edit"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        // Reached only when the view-model call succeeded; Href echoes the full request URL,
        // because GetDisplayUrl combines scheme, host, path base, path and query string.
        return Ok(data);
    }

    /// <summary>
    /// View: Save Storage Queue_Edit.
    /// Implement this method to enable saving in Storage Queue_Edit Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveStorageQueueEditAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Thrown when the method is called, before any Task exists, so a caller sees the exception
        // at the call itself rather than from a faulted task; an override returning a Task<object>
        // enables saving for this view.
        throw new NotImplementedException("SaveStorageQueueEditAsync");
    }

    /// <summary>
    /// View: Get Web Job (Triggered)_Edit in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> WebJobTriggeredEdit(string resourceName, string applicationName)
    {
        object viewModelData;

        try
        {
            // Same flow as the storage queue view: both names are passed through in the same
            // order, resource first and application second, to the triggered web job getter.
            object json = await GetWebJobTriggeredEditViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            // An exception here stops the method before GetTemplates or the version lookup run, so
            // a failing view model triggers no template work.
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // The template list is "_CommonScripts" then "Web Job - Triggered_Edit"; that name uses a
        // hyphen and drops the parentheses seen in the summary, and GetTemplates receives it
        // exactly as written.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Web Job (Triggered)_Edit: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "Web Job - Triggered_Edit"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        // Version is read from the assembly of this.GetType(), the concrete subclass, which need
        // not be the assembly holding this class; a null FileVersion passes through the ?. as
        // null.
        return Ok(data);
    }

    /// <summary>
    /// View: Save Web Job (Triggered)_Edit.
    /// Implement this method to enable saving in Web Job (Triggered)_Edit Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveWebJobTriggeredEditAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Default for subclasses that do not support saving this view; the message carries the
        // method name, so the exception itself identifies which view was saved.
        throw new NotImplementedException("SaveWebJobTriggeredEditAsync");
    }

    /// <summary>
    /// View: Get API Management Service_API Test in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> APIManagementServiceAPITest(string resourceName, string applicationName)
    {
        object viewModelData;

        try
        {
            // Awaits the API test view model; the two parameters map one-to-one onto the getter's
            // arguments, and nothing else about the request is passed to it.
            object json = await GetAPIManagementServiceAPITestViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            // The catch filters on Exception, so every exception type from the getter,
            // cancellation included, becomes status 500 here.
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // Templates pair "_CommonScripts" with "API Management Service - API_Test", whose spacing
        // and underscore differ from the method name; both go to GetTemplates in this order.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the API Management Service_API Test: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "API Management Service - API_Test"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        // Returns 200 with the single-item collection; the view model, templates, Href and version
        // travel together so the client can render and refetch from one response.
        return Ok(data);
    }

    /// <summary>
    /// View: Save API Management Service_API Test.
    /// Implement this method to enable saving in API Management Service_API Test Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveAPIManagementServiceAPITestAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Must be overridden to accept saves from the API test view; until then any save attempt
        // for this view fails with NotImplementedException.
        throw new NotImplementedException("SaveAPIManagementServiceAPITestAsync");
    }

    /// <summary>
    /// View: Get Application Insights_Queries in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> ApplicationInsightsQueries(string resourceName, string applicationName)
    {
        object viewModelData;

        try
        {
            // The telemetry query view model is fetched with the same two names; this method adds
            // no parameters of its own, unlike the paginated views.
            object json = await GetApplicationInsightsQueriesViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            // Status 500 with the message string is the only failure path; the response never
            // carries a partial collection.
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // Templates for this view are "_CommonScripts" followed by "Application Insights_Queries",
        // always in that order.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Application Insights_Queries: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "Application Insights_Queries"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        // Href is built from the live request on each call, so the same view reached through
        // different URLs reports each of those URLs.
        return Ok(data);
    }

    /// <summary>
    /// View: Save Application Insights_Queries.
    /// Implement this method to enable saving in Application Insights_Queries Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveApplicationInsightsQueriesAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Throws until overridden; the base class provides no saving for the telemetry query view.
        throw new NotImplementedException("SaveApplicationInsightsQueriesAsync");
    }

    /// <summary>
    /// View: Get Container App_Logs in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> ContainerAppLogs(string resourceName, string applicationName, [FromQuery]ContainerAppLogsPaginationParameters containerapplogspaginationparameters)
    {
        // Assigned only from the getter's result below; no default view model exists if the call
        // fails.
        object viewModelData;

        try
        {
            // The pagination parameters bound from the query are handed to the getter unchanged;
            // this method neither reads nor checks them, so paging rules live entirely in the
            // implementation.
            object json = await GetContainerAppLogsViewModelAsync(resourceName, applicationName, containerapplogspaginationparameters); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            // A failure while fetching a page returns 500 with the message, so the client keeps no
            // Href for the page it requested.
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // Because Href comes from GetDisplayUrl, it keeps whatever query string selected this page
        // of logs, letting the client refetch the same page from the response.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Container App_Logs: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "Container App_Logs"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        // Returns 200 with the requested page's view model as the single item.
        return Ok(data);
    }

    /// <summary>
    /// View: Save Container App_Logs.
    /// Implement this method to enable saving in Container App_Logs Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveContainerAppLogsAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Saving from the container log view is off until a subclass overrides this method.
        throw new NotImplementedException("SaveContainerAppLogsAsync");
    }

    /// <summary>
    /// View: Get Cosmos DB - Container_Post in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> CosmosDBContainerPost(string resourceName, string applicationName)
    {
        object viewModelData;

        try
        {
            // Fetches the view model for posting to a document database container using the
            // resource and application names.
            object json = await GetCosmosDBContainerPostViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            // Same 500 path as the other views; only the message text reaches the client.
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // Templates are "_CommonScripts" followed by "Cosmos DB - Container_Post", the name
        // containing spaces around the hyphen.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Cosmos DB - Container_Post: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "Cosmos DB - Container_Post"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        // The view model is returned wrapped; whatever posting the view offers is handled through
        // the Save hook below, not here.
        return Ok(data);
    }

    /// <summary>
    /// View: Save Cosmos DB - Container_Post.
    /// Implement this method to enable saving in Cosmos DB - Container_Post Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveCosmosDBContainerPostAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Override to accept data posted from this view; the base version throws before returning
        // any Task.
        throw new NotImplementedException("SaveCosmosDBContainerPostAsync");
    }

    /// <summary>
    /// View: Get Event Hub_Post in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> EventHubPost(string resourceName, string applicationName)
    {
        object viewModelData;

        try
        {
            // Fetches the event hub posting view model; the two names are passed straight through.
            object json = await GetEventHubPostViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            // Any failure in the getter becomes 500 with its message, and no template lookup takes
            // place.
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // Templates are "_CommonScripts" and "Event Hub_Post" in that order.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Event Hub_Post: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "Event Hub_Post"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        // Returns 200 with the one-item collection.
        return Ok(data);
    }

    /// <summary>
    /// View: Save Event Hub_Post.
    /// Implement this method to enable saving in Event Hub_Post Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveEventHubPostAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Posting from the event hub view reaches a subclass only through an override of this
        // method; the base throws.
        throw new NotImplementedException("SaveEventHubPostAsync");
    }

    /// <summary>
    /// View: Get Cosmos DB_Create Container in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> CosmosDBCreateContainer(string resourceName, string applicationName)
    {
        object viewModelData;

        try
        {
            // Fetches the view model for creating a container, using the same two names.
            object json = await GetCosmosDBCreateContainerViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // The template name here is "Cosmos DB_CreateContainer" with no space, unlike "Create
        // Container" in the summary; GetTemplates receives the unspaced form.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Cosmos DB_Create Container: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "Cosmos DB_CreateContainer"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        // Returns 200 with the view model as the only item.
        return Ok(data);
    }

    /// <summary>
    /// View: Save Cosmos DB_Create Container.
    /// Implement this method to enable saving in Cosmos DB_Create Container Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveCosmosDBCreateContainerAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Creating a container from this view stays unavailable until a subclass overrides this
        // method.
        throw new NotImplementedException("SaveCosmosDBCreateContainerAsync");
    }

    /// <summary>
    /// View: Get Cosmos DB_Keys in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> CosmosDBKeys(string resourceName, string applicationName)
    {
        object viewModelData;

        try
        {
            // Fetches the keys view model with the same two names; the object is passed to the
            // client as returned.
            object json = await GetCosmosDBKeysViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            // On failure the message alone is returned with 500.
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // Templates are "_CommonScripts" followed by "Cosmos DB_Keys".
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Cosmos DB_Keys: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "Cosmos DB_Keys"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        return Ok(data);
    }

    /// <summary>
    /// View: Save Cosmos DB_Keys.
    /// Implement this method to enable saving in Cosmos DB_Keys Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveCosmosDBKeysAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Throws until overridden, so the keys view has no saving by default.
        throw new NotImplementedException("SaveCosmosDBKeysAsync");
    }

    /// <summary>
    /// View: Get Cosmos DB_Query in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> CosmosDBQuery(string resourceName, string applicationName)
    {
        object viewModelData;

        try
        {
            // Fetches the query view model for the named resource and application.
            object json = await GetCosmosDBQueryViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // Templates are "_CommonScripts" followed by "Cosmos DB_Query"; the view model is the
        // collection's only item.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Cosmos DB_Query: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "Cosmos DB_Query"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        return Ok(data);
    }

    /// <summary>
    /// View: Save Cosmos DB_Query.
    /// Implement this method to enable saving in Cosmos DB_Query Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveCosmosDBQueryAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Override to accept saves from the query view; the base throws NotImplementedException.
        throw new NotImplementedException("SaveCosmosDBQueryAsync");
    }

    /// <summary>
    /// View: Get Cosmos DB_Throughput in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> CosmosDBThroughput(string resourceName, string applicationName)
    {
        object viewModelData;

        try
        {
            // Fetches the throughput view model using the same two names.
            object json = await GetCosmosDBThroughputViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // Templates are "_CommonScripts" followed by "Cosmos DB_Throughput".
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Cosmos DB_Throughput: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "Cosmos DB_Throughput"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        return Ok(data);
    }

    /// <summary>
    /// View: Save Cosmos DB_Throughput.
    /// Implement this method to enable saving in Cosmos DB_Throughput Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveCosmosDBThroughputAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Throughput changes submitted from this view reach a subclass only through an override;
        // the base throws.
        throw new NotImplementedException("SaveCosmosDBThroughputAsync");
    }

    /// <summary>
    /// View: Get Data Factory Pipeline - Failed Run_History in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> DataFactoryPipelineFailedRunHistory(string resourceName, string applicationName)
    {
        object viewModelData;

        try
        {
            // Fetches the failed-run history view model; unlike the plain pipeline history view,
            // no pagination parameters are passed.
            object json = await GetDataFactoryPipelineFailedRunHistoryViewModelAsync(resourceName, applicationName); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            // A failing getter returns 500 with its message before the seven-entry template list
            // is requested.
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // Seven templates are requested: "_CommonScripts", four shared "#DataFactory..." entries
        // and this view's own template, which sits fifth, between "#DataFactoryPipelineHeader" and
        // "#DataFactoryPipelineDetails", in the order GetTemplates receives them.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Data Factory Pipeline - Failed Run_History: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
{
    Data = viewModelData // Data can be anything from the implementation.
},
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "#DataFactoryScripts", "#DataFactoryHeader", "#DataFactoryPipelineHeader", "Data Factory Pipeline - Failed Run_History", "#DataFactoryPipelineDetails", "#DataFactoryPipelineFooter"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        // Returns 200 with the failed-run view model as the single item.
        return Ok(data);
    }

    /// <summary>
    /// View: Save Data Factory Pipeline - Failed Run_History.
    /// Implement this method to enable saving in Data Factory Pipeline - Failed Run_History Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveDataFactoryPipelineFailedRunHistoryAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // Saving from the failed-run history view stays off until a subclass overrides this
        // method.
        throw new NotImplementedException("SaveDataFactoryPipelineFailedRunHistoryAsync");
    }

    /// <summary>
    /// View: Get Data Factory Pipeline_History in ViewModel format.
    /// </summary>
    /// <param name="resourceName">ResourceName</param> 
    /// <param name="applicationName">ApplicationName / Application logical name defined in Configuration.json</param> 
    private async Task<ActionResult<Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> DataFactoryPipelineHistory(string resourceName, string applicationName, [FromQuery]DFPaginationParameters dfpaginationparameters)
    {
        object viewModelData;

        try
        {
            // The pagination parameters bound from the query are passed to the getter unchanged;
            // the paging rules are left to the implementation.
            object json = await GetDataFactoryPipelineHistoryViewModelAsync(resourceName, applicationName, dfpaginationparameters); ;
            viewModelData = json;
        }
        catch (Exception ex)
        {
            // Any exception while fetching a page returns 500 with its message.
            return StatusCode(500, ex.Message);
        }

        var includeTinyBootstrap = false;

        // The same shared templates appear as in the failed-run view, but this view's own template
        // comes last, after "#DataFactoryPipelineFooter"; a change to either list affects only
        // that view.
        var data = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto // Root node.
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                /* ViewModel for the Data Factory Pipeline_History: resources can be the middle (or end) of the URI path */
                Items =
                [
                    new Libraries.Agent.Dtos.ApiCollection.ItemDto
        {
            Data = viewModelData // Data can be anything from the implementation.
        },
                ],
                /* Container ViewModel for all underlying "Href" links. Contains all properties and configuration for lists and forms to be generated. */
                Template = GetTemplates(["_CommonScripts", "#DataFactoryScripts", "#DataFactoryHeader", "#DataFactoryPipelineHeader", "#DataFactoryPipelineDetails", "#DataFactoryPipelineFooter", "Data Factory Pipeline_History"], includeTinyBootstrap),
                /* The client needs to know where to go to fetch the ViewModel for the resource */
                Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType())?.Location!)?.FileVersion
            }
        };

        // Href includes the query string that chose this page, so the response points back to the
        // same page of pipeline history.
        return Ok(data);
    }

    /// <summary>
    /// View: Save Data Factory Pipeline_History.
    /// Implement this method to enable saving in Data Factory Pipeline_History Print View.
    /// </summary>
    /// <param name="data">Data from the Print View.</param>
    protected virtual Task<object> SaveDataFactoryPipelineHistoryAsync(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // The last save hook; like the others, it throws until a subclass overrides it.
        throw new NotImplementedException("SaveDataFactoryPipelineHistoryAsync");
    }
}
