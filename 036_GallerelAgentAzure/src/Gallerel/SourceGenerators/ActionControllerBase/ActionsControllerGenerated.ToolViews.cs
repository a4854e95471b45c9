using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;

namespace Gallerel.SourceGenerators.ActionControllerBase;

/// <summary>
/// Controller for actions for Gallerel.Agent.Azure.
/// </summary>
public abstract partial class ActionsControllerGenerated : ActionsControllerBase
{
    #region Action Group Application Insights - Queries
    /// <summary>
    /// Every action in this class follows the same shape. It loads the view model, wraps it as the
    /// only item of a collection, attaches the named templates, the request URL and the assembly
    /// file version, and returns 200. Only the call that loads the view model is guarded, so an
    /// exception from GetTemplates, the Uri constructor or the version lookup is not turned into a
    /// 500 here.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> ApplicationInsightsQueries(string resourceName, string applicationName)
    {
        // The model is declared outside the try so it can be used after it. The catch always
        // returns, so the model is always assigned once execution gets past the try.
        dynamic viewModel;
        try
        {
            viewModel = await GetApplicationInsightsQueriesViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Any exception from the loader becomes a 500 whose body is just the exception
            // message, with no other detail about the failure.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // Items always holds exactly one entry, the view model, even when the loader returns null
        // or an empty result.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // The model is dynamic, so its shape is not checked at compile time.
                        // Whatever the loader returns is passed to the response as is, and the
                        // templates must match the property names it exposes.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "Application Insights_Queries"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // Ok wraps the collection in a 200 response. Errors never reach this point because the
        // catch returns first.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveApplicationInsightsQueriesAsync(ActionPostRequestDto data)
    {
        // Unless a derived class overrides this, calling it always throws, naming the method in
        // the message.
        throw new NotImplementedException("SaveApplicationInsightsQueriesAsync");
    }
    #endregion

    #region Action Group Container App - Logs
    /// <summary>
    /// The pagination object is passed to the loader untouched. Paging is applied only by the
    /// loader, not here.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> ContainerAppLogs(string resourceName, string applicationName, ContainerAppLogsPaginationParameters containerapplogspaginationparameters)
    {
        // The model stays outside the try so the response below can use it. It is always assigned
        // when execution continues.
        dynamic viewModel;
        try
        {
            viewModel = await GetContainerAppLogsViewModelAsync(resourceName, applicationName, containerapplogspaginationparameters);
        }
        catch (Exception ex)
        {
            // A failure while loading logs, including one caused by bad paging values inside the
            // loader, comes back as a 500 with the exception message.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // The Href below is built from GetDisplayUrl, which includes the query string. Paging
        // values bound from the query therefore appear in the returned link.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // The paged result is the single item in the collection.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "Container App_Logs"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // Only a successful load reaches this point.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveContainerAppLogsAsync(ActionPostRequestDto data)
    {
        // Always throws until a derived class provides the save logic.
        throw new NotImplementedException("SaveContainerAppLogsAsync");
    }
    #endregion

    #region Action Group Cosmos DB - Container_Post
    /// <summary>
    /// The template name here is "Cosmos DB - Container_Post" with a dash. It must match the stored
    /// template name exactly, or GetTemplates will not find it.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBContainerPost(string resourceName, string applicationName)
    {
        // Declared before the try, and always assigned once execution passes the catch.
        dynamic viewModel;
        try
        {
            viewModel = await GetCosmosDBContainerPostViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The loader's exception message becomes the body of the 500 response.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // The version comes from this.GetType(), the runtime type. A subclass in another assembly
        // therefore reports that assembly's file version, not this one's.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // The single item holds the loaded model unchanged.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "Cosmos DB - Container_Post"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // A 200 status is returned with one item.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveCosmosDBContainerPostAsync(ActionPostRequestDto data)
    {
        // Always throws unless overridden.
        throw new NotImplementedException("SaveCosmosDBContainerPostAsync");
    }
    #endregion

    #region Action Group Event Hub_Post
    /// <summary>
    /// The template name here is "Event Hub_Post". The template list must keep using this exact
    /// name.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> EventHubPost(string resourceName, string applicationName)
    {
        // Declared outside the try so the response can use it.
        dynamic viewModel;
        try
        {
            // Only this await is guarded by the catch.
            viewModel = await GetEventHubPostViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // A failure returns a 500 with the message text and nothing else.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // The shape of the response is the same as in the other actions.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // This is the only item in the collection.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "Event Hub_Post"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // This line is reached only after a successful load.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveEventHubPostAsync(ActionPostRequestDto data)
    {
        // Always throws until it is overridden.
        throw new NotImplementedException("SaveEventHubPostAsync");
    }
    #endregion

    #region Action Group Cosmos DB_CreateContainer
    /// <summary>
    /// The same shape as the other Cosmos DB actions, with its own template name.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBCreateContainer(string resourceName, string applicationName)
    {
        // Always assigned when execution continues past the catch.
        dynamic viewModel;
        try
        {
            viewModel = await GetCosmosDBCreateContainerViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The loader's exception message is returned with a 500.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // One item is returned, together with the shared and action templates.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // The loaded model is placed here unchanged.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "Cosmos DB_CreateContainer"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // A 200 status is returned on success.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveCosmosDBCreateContainerAsync(ActionPostRequestDto data)
    {
        // Always throws unless overridden.
        throw new NotImplementedException("SaveCosmosDBCreateContainerAsync");
    }
    #endregion

    #region Action Group Cosmos DB_Keys
    /// <summary>
    /// The keys view model is returned inside the response body as is. Nothing here filters or
    /// masks its contents.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBKeys(string resourceName, string applicationName)
    {
        // Declared before the try and used after it.
        dynamic viewModel;
        try
        {
            viewModel = await GetCosmosDBKeysViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // A failure to load the keys returns a 500 with the exception message.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // The same single-item collection as the other actions.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // The model is placed as returned by the loader.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "Cosmos DB_Keys"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // A 200 status is returned with the keys model.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveCosmosDBKeysAsync(ActionPostRequestDto data)
    {
        // Always throws until it is overridden.
        throw new NotImplementedException("SaveCosmosDBKeysAsync");
    }
    #endregion

    #region Action Group Cosmos DB_Query
    /// <summary>
    /// The query action takes no pagination, so any limits apply only inside the loader.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBQuery(string resourceName, string applicationName)
    {
        // Assigned only in the try. The catch returns before any use.
        dynamic viewModel;
        try
        {
            viewModel = await GetCosmosDBQueryViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // A 500 is returned with the exception message.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // The response shape is the same as in the other actions.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // This holds the single item.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "Cosmos DB_Query"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // A 200 status is returned on success.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveCosmosDBQueryAsync(ActionPostRequestDto data)
    {
        // Always throws unless overridden.
        throw new NotImplementedException("SaveCosmosDBQueryAsync");
    }
    #endregion

    #region Action Group Cosmos DB_Throughput
    /// <summary>
    /// Throughput data is loaded through its own view model callback.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> CosmosDBThroughput(string resourceName, string applicationName)
    {
        // Declared outside the try.
        dynamic viewModel;
        try
        {
            viewModel = await GetCosmosDBThroughputViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // A 500 is returned with the exception message.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // One item is returned with its templates.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // The loaded model is placed here.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "Cosmos DB_Throughput"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // A 200 status is returned on success.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveCosmosDBThroughputAsync(ActionPostRequestDto data)
    {
        // Always throws until it is overridden.
        throw new NotImplementedException("SaveCosmosDBThroughputAsync");
    }
    #endregion

    #region Action Group Data Factory Pipeline - Failed Run_History
    /// <summary>
    /// This action sends seven template names. The action's own template sits between the pipeline
    /// header and details entries, while Pipeline_History sends the same names with its own
    /// template last. GetTemplates receives them in the order written, so keep that order unless
    /// you have checked how GetTemplates uses it.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> DataFactoryPipelineFailedRunHistory(string resourceName, string applicationName)
    {
        // Always assigned once execution passes the catch.
        dynamic viewModel;
        try
        {
            viewModel = await GetDataFactoryPipelineFailedRunHistoryViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // A 500 is returned with the exception message.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // The shared Data Factory templates are included along with the action's own template.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // The single item holds the pipeline run data.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "#DataFactoryScripts", "#DataFactoryHeader", "#DataFactoryPipelineHeader", "Data Factory Pipeline - Failed Run_History", "#DataFactoryPipelineDetails", "#DataFactoryPipelineFooter"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // A 200 status is returned on success.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveDataFactoryPipelineFailedRunHistoryAsync(ActionPostRequestDto data)
    {
        // Always throws unless overridden.
        throw new NotImplementedException("SaveDataFactoryPipelineFailedRunHistoryAsync");
    }
    #endregion

    #region Action Group Data Factory Pipeline_History
    /// <summary>
    /// This takes its own pagination type. The values are passed to the loader unchanged and also
    /// appear in the Href query string.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> DataFactoryPipelineHistory(string resourceName, string applicationName, DFPaginationParameters dfpaginationparameters)
    {
        // Declared outside the try.
        dynamic viewModel;
        try
        {
            viewModel = await GetDataFactoryPipelineHistoryViewModelAsync(resourceName, applicationName, dfpaginationparameters);
        }
        catch (Exception ex)
        {
            // A 500 is returned with the exception message.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // The action's own template is placed last in the list here.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // This holds the single item.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "#DataFactoryScripts", "#DataFactoryHeader", "#DataFactoryPipelineHeader", "#DataFactoryPipelineDetails", "#DataFactoryPipelineFooter", "Data Factory Pipeline_History"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // A 200 status is returned on success.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveDataFactoryPipelineHistoryAsync(ActionPostRequestDto data)
    {
        // Always throws until it is overridden.
        throw new NotImplementedException("SaveDataFactoryPipelineHistoryAsync");
    }
    #endregion

    #region Action Group Function - Failed Execution_History
    /// <summary>
    /// This shares the "#FunctionHistory" template with Function_History.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> FunctionFailedExecutionHistory(string resourceName, string applicationName)
    {
        // Always assigned when execution continues past the catch.
        dynamic viewModel;
        try
        {
            viewModel = await GetFunctionFailedExecutionHistoryViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // A 500 is returned with the exception message.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // Three template names are sent: the shared scripts, the shared function history template,
        // and this action's own template.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // The loaded model is placed here.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "#FunctionHistory", "Function - Failed Execution_History"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // A 200 status is returned on success.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveFunctionFailedExecutionHistoryAsync(ActionPostRequestDto data)
    {
        // Always throws unless overridden.
        throw new NotImplementedException("SaveFunctionFailedExecutionHistoryAsync");
    }
    #endregion

    #region Action Group Function_History
    /// <summary>
    /// The pagination values go to the loader unchanged.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> FunctionHistory(string resourceName, string applicationName, FHPaginationParameters fhpaginationparameters)
    {
        // Declared outside the try.
        dynamic viewModel;
        try
        {
            viewModel = await GetFunctionHistoryViewModelAsync(resourceName, applicationName, fhpaginationparameters);
        }
        catch (Exception ex)
        {
            // A 500 is returned with the exception message.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // This uses the same shared "#FunctionHistory" template as the failed-execution action.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // This holds the single item.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "#FunctionHistory", "Function_History"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // A 200 status is returned on success.
        return Ok(response);
    }

    /// <summary>
    /// Callback that should be overridden by the consumer
    /// that should implement the callback to be able save
    /// the data submitted from the form/template
    /// </summary>
    protected virtual Task<dynamic> SaveFunctionHistoryAsync(ActionPostRequestDto data)
    {
        // Always throws until it is overridden.
        throw new NotImplementedException("SaveFunctionHistoryAsync");
    }
    #endregion

    #region Action Group Web Job - Continuous_History
    /// <summary>
    /// Unlike the other action groups, this one has no Save callback.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> WebJobContinuousHistory(string resourceName, string applicationName, WJCPaginationParameters wjcpaginationparameters)
    {
        // Always assigned once execution passes the catch.
        dynamic viewModel;
        try
        {
            viewModel = await GetWebJobContinuousHistoryViewModelAsync(resourceName, applicationName, wjcpaginationparameters);
        }
        catch (Exception ex)
        {
            // A 500 is returned with the exception message.
            return StatusCode(500, ex.Message);
        }

        // Removing _CommonScripts from Templates and return only for Action. This will remove _CommonScripts when being rendered on 'Edit Activity Forms' in the user interface.

        bool isActionTemplate = false;

        // The paging values from the query string appear in the Href.
        var response = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items =
                [
                    new()
                    {
                        // The loaded model is placed here.
                        Data = viewModel
                    }
                ],
                Template = this.GetTemplates(["_CommonScripts", "Web Job - Continuous_History"], isActionTemplate),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = (FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)).FileVersion
            }
        };

        // A 200 status is returned on success.
        return Ok(response);
    }
    #endregion
}
