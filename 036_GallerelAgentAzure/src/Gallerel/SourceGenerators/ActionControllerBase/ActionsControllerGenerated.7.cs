/*
 * Turns each save action into an HTTP reply. A private wrapper awaits its matching protected
 * virtual hook, places whatever the hook returns as the single item of an ApiCollectionDto, adds
 * the request's display URL and the file version of the concrete controller's assembly, and
 * answers 200. Any exception from the hook becomes a 500 whose body is only the exception message.
 * Every hook here throws NotImplementedException, so a derived controller must override the hook
 * for each resource type it supports, or that action always answers 500.
 */
#pragma warning disable
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using System.Diagnostics;
using System.Reflection;

namespace Gallerel.SourceGenerators.ActionControllerBase;

#pragma warning restore 
public abstract partial class ActionsControllerGenerated : global::Gallerel.Libraries.Agent.Controllers.ActionsControllerBase
{
    /// <summary>
    /// Every wrapper below has this shape. Only the hook call sits inside the try, so only hook
    /// failures become the 500 reply. The envelope is built after the catch, once the result is
    /// known to be assigned.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveAPIManagementService(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // This is left unassigned on purpose. The compiler accepts the later read because the
        // catch path always returns, so execution only moves past the try after the assignment has
        // run.
        object responseItem;
        try
        {
            // The default hook throws synchronously instead of returning a faulted task. Because
            // the call itself is inside the try, both ways of failing are caught. A null task
            // returned by an override would make the await throw NullReferenceException, which is
            // also caught here.
            var result = await SaveAPIManagementServiceAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            // Only the message is sent back, with no stack trace or inner exception text. For a
            // hook that was not overridden, the body is just the hook name, such as
            // SaveAPIManagementServiceAsync. Catching Exception also covers
            // OperationCanceledException, so a cancelled request is reported as 500 too.
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        // Items always holds exactly one entry. When the hook returns null, Data is null; the list
        // is never empty.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        // Ok wraps the DTO in a 200 result. The StatusCode branch above returns an ObjectResult,
        // and it converts implicitly to the same declared ActionResult type.
        return Ok(response);
    }
    /// <summary>
    /// This is the override point for this resource type. The wrapper passes data through
    /// unchanged, and whatever object the override returns becomes the item's Data.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveAPIManagementServiceAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // The method is not marked async, so this throws at the call rather than through the task.
        // The wrapper turns it into a 500 whose message is this method name.
        throw new NotImplementedException("SaveAPIManagementServiceAsync");
    }
    /// <summary>
    /// The contract matches the wrapper above; only the awaited hook differs. A change to the
    /// envelope or the error reply has to be repeated in every wrapper to keep all responses
    /// uniform.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveAppRegistration(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveAppRegistrationAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        // Href comes from GetDisplayUrl, which joins the current request's scheme, host, path
        // base, path and query string. A request with a query string therefore sees that query
        // echoed back in Href.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// Returning Task&lt;object&gt; lets each override choose its own result shape, and the wrapper
    /// never inspects it.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveAppRegistrationAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveAppRegistrationAsync");
    }
    /// <summary>
    /// The request body reaches the hook untouched. The wrapper performs no validation or null
    /// check, so a null data argument arrives as null in the override.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveApplicationInsights(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveApplicationInsightsAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        // GetType() returns the runtime type, so the version is read from the assembly that holds
        // the concrete derived controller, not necessarily the one holding this base class. The
        // lookup runs again on every successful call.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// An override may be async or may return Task.FromResult; the wrapper awaits either one the
    /// same way.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveApplicationInsightsAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveApplicationInsightsAsync");
    }
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveAzureSubscription(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveAzureSubscriptionAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            // Exceptions thrown while building the envelope below, such as from the URL or version
            // lookup, fall outside this try. This code does not turn them into the message-only
            // 500.
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// The base class gives no default behaviour for this resource type, so callers get a 500 until
    /// a subclass overrides the hook.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveAzureSubscriptionAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveAzureSubscriptionAsync");
    }
    /// <summary>
    /// Worked case: a subclass that overrides only SaveCertificateAsync to return a DTO makes this
    /// answer 200 with that DTO as the single item. Every other save action still answers 500 with
    /// its own hook name as the body.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveCertificate(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveCertificateAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// If an override throws with a custom message, that exact text becomes the 500 body, so
    /// messages should not carry anything unfit for the caller.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveCertificateAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveCertificateAsync");
    }
    /// <summary>
    /// The declared return type is ActionResult of ApiCollectionDto, so both the success envelope
    /// and the plain-string error fit one type.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveContainerAppEnvironment(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveContainerAppEnvironmentAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            // The status is fixed at 500 for every failure, including argument or not-found errors
            // thrown by an override. An override cannot choose another status code by throwing.
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// An override is needed before this environment action returns anything other than 500.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveContainerAppEnvironmentAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveContainerAppEnvironmentAsync");
    }
    /// <summary>
    /// The wrapper holds no state between calls. Each request gets its own responseItem and
    /// envelope, so concurrent requests do not share results.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveContainerApp(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveContainerAppAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        // A new ApiCollectionDto is built per request, with nothing cached. Href and Version
        // therefore reflect the current request and the currently loaded assembly.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// The base throws, so the matching wrapper always answers 500 unless this is overridden.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveContainerAppAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveContainerAppAsync");
    }
    /// <summary>
    /// The hook is awaited exactly once per call, with no retry. A transient failure in the
    /// override reaches the caller directly as a 500.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveCosmosDBContainer(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveCosmosDBContainerAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// This default throws before any work is done, so no partial save can happen through the base
    /// class.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveCosmosDBContainerAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveCosmosDBContainerAsync");
    }
    /// <summary>
    /// The wrapper adds nothing to the hook's result. Data carries the override's object exactly as
    /// returned.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveCosmosDBScript(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveCosmosDBScriptAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    protected virtual global::System.Threading.Tasks.Task<object> SaveCosmosDBScriptAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        // The message text equals the method name, so a 500 body reading SaveCosmosDBScriptAsync
        // shows that no override exists.
        throw new NotImplementedException("SaveCosmosDBScriptAsync");
    }
    /// <summary>
    /// This follows the same flow: await the hook, wrap one item, answer 200; any hook exception
    /// ends the call early with 500.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveCosmosDB(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveCosmosDBAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// A subclass overriding this should return the saved entity or a status object; the wrapper
    /// serializes whatever comes back.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveCosmosDBAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveCosmosDBAsync");
    }
    /// <summary>
    /// This wrapper reports its own hook failures like any other. A failure inside the override
    /// yields 500, not a result describing the failure.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveDataFactoryPipelineFailedRun(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveDataFactoryPipelineFailedRunAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// Until this is overridden, the action always responds 500 with this method name as its body.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveDataFactoryPipelineFailedRunAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveDataFactoryPipelineFailedRunAsync");
    }
    /// <summary>
    /// The error path returns before the envelope is built, so no Href or Version appears in a
    /// failure reply, only the message string.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveDataFactoryPipeline(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveDataFactoryPipelineAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// There is no shared state with the other hooks; each resource type is overridden and behaves
    /// independently.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveDataFactoryPipelineAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveDataFactoryPipelineAsync");
    }
    /// <summary>
    /// Control returns to the framework only after the hook's task completes. A long-running
    /// override holds the request open for that whole time.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveDataFactory(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveDataFactoryAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// The default behaviour is a synchronous throw that surfaces through the wrapper as a 500.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveDataFactoryAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveDataFactoryAsync");
    }
    /// <summary>
    /// This is the last wrapper, identical in shape to the others. Its Data is whatever
    /// SaveEventGridTopicSubscriptionAsync returns, or it answers 500 if that hook throws.
    /// </summary>
    private async global::System.Threading.Tasks.Task<global::Microsoft.AspNetCore.Mvc.ActionResult<global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveEventGridTopicSubscription(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object responseItem;
        try
        {
            var result = await SaveEventGridTopicSubscriptionAsync(data);
            responseItem = result;
        }
        catch (Exception error)
        {
            return StatusCode(StatusCodes.Status500InternalServerError, error.Message);
        }

        // Version may differ from the base library's version whenever the derived controller lives
        // in another assembly, because it is looked up from the runtime type.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // Actual return data.
                        Data = responseItem
                    }
                ],
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request)),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return Ok(response);
    }
    /// <summary>
    /// This is the final override point. Like every hook here, it must be overridden in a subclass
    /// for its action to succeed.
    /// </summary>
    protected virtual global::System.Threading.Tasks.Task<object> SaveEventGridTopicSubscriptionAsync(global::Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        throw new NotImplementedException("SaveEventGridTopicSubscriptionAsync");
    }
}
