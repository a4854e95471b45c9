/*
 * Wraps each resource-kind save operation in a uniform POST action. A private action method awaits
 * its matching protected virtual SaveXAsync handler, then places whatever object comes back into
 * an ApiCollectionDto with one item, the request's display address and the file version of the
 * concrete controller's assembly. A derived controller supplies behavior by overriding only the
 * handlers it needs; any handler it leaves alone throws NotImplementedException, which the paired
 * action turns into a 500 response carrying the exception message. The pairs share nothing but the
 * inherited base and the current HttpContext, and no call order is required between them.
 */
namespace Gallerel.SourceGenerators.ActionControllerBase;

using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;

public abstract partial class ActionsControllerGenerated : ActionsControllerBase
{
    /// <summary>
    /// Saves EventGridTopic configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveEventGridTopic Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveEventGridTopic(ActionPostRequestDto data)
    {
        // Declared outside the try so the envelope below can read it; because the catch always
        // returns, the compiler treats result as assigned once control gets past the try.
        object result;
        // Only the handler call is guarded: anything thrown by SaveEventGridTopicAsync, or by the
        // task it returns, becomes a 500, while an exception raised while building the envelope
        // below is not caught here.
        try
        {
            // The call dispatches virtually, so a derived controller's override runs; awaiting
            // rethrows a faulted task's exception at this point, and a null task from an override
            // throws NullReferenceException, both of which land in the catch.
            var actionResult = await this.SaveEventGridTopicAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            // Only the message text reaches the client; the exception type, stack trace and inner
            // exceptions are dropped. With the base handler left as is, the body is the text
            // SaveEventGridTopicAsync.
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // The success envelope always holds exactly one item whose Data is the handler's object as
        // returned, even when that object is null, together with the request address and a version
        // string.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        // Every path that gets this far answers 200 OK; the only other status this action produces
        // is the 500 from the catch.
        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveEventGridTopic dynamically generated Function
    /// Saves EventGridTopic.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveEventGridTopic Action.</returns>
    protected virtual Task<object> SaveEventGridTopicAsync(ActionPostRequestDto data)
    {
        // This is the default when no derived class overrides the handler. The paired action
        // catches it, so the caller sees a 500 rather than an unhandled exception, and an override
        // that calls the base method gets the same result.
        throw new NotImplementedException(message: "SaveEventGridTopicAsync");
    }

    /// <summary>
    /// Saves EventHubNamespace configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveEventHubNamespace Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveEventHubNamespace(ActionPostRequestDto data)
    {
        // Typed as object because the handler contract is Task<object>, so the single item can
        // carry whatever result shape the override chooses.
        object result;
        try
        {
            // Runs the handler to completion before any response is built, so Href and Version are
            // computed only for requests whose handler succeeded.
            var actionResult = await this.SaveEventHubNamespaceAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            // OperationCanceledException is also an Exception, so a cancelled handler is reported
            // as a 500 just like any other failure.
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // Href comes from GetDisplayUrl, which joins the scheme, host, path base, path and query
        // string of the incoming request without escaping. Uri then parses that string, so Href
        // echoes the address the client posted to, query included.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveEventHubNamespace dynamically generated Function
    /// Saves EventHub Namespace.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveEventHubNamespace Action.</returns>
    protected virtual Task<object> SaveEventHubNamespaceAsync(ActionPostRequestDto data)
    {
        // Left unoverridden, this yields a 500 response whose body is SaveEventHubNamespaceAsync,
        // which a client can use to tell a missing handler from a handler failure.
        throw new NotImplementedException(message: "SaveEventHubNamespaceAsync");
    }

    /// <summary>
    /// Saves EventHub configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveEventHub Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveEventHub(ActionPostRequestDto data)
    {
        // Stays unassigned if the handler throws, but that path returns from the catch before
        // result is ever read.
        object result;
        try
        {
            // The request DTO is passed through untouched; any validation of data is up to the
            // override.
            var actionResult = await this.SaveEventHubAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            // A handler that wants to report a failure with a different status code has no way to
            // do so by throwing; every exception maps to 500 here.
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // Assembly.GetAssembly(this.GetType()) picks the assembly of the concrete derived
        // controller, not the one declaring this class, so a subclass in another assembly reports
        // its own file version. That version resource is read from the assembly's file path on
        // every successful request.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveEventHub dynamically generated Function
    /// Saves EventHub.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveEventHub Action.</returns>
    protected virtual Task<object> SaveEventHubAsync(ActionPostRequestDto data)
    {
        // An override must return a Task<object>; returning a completed task with a null result
        // still produces a 200 whose single item has null Data.
        throw new NotImplementedException(message: "SaveEventHubAsync");
    }

    /// <summary>
    /// Saves FunctionFailedExecution configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveFunctionFailedExecution Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveFunctionFailedExecution(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // For example, an override that returns true produces a 200 response whose collection
            // holds one ItemDto with Data set to true.
            var actionResult = await this.SaveFunctionFailedExecutionAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            // An exception with an empty message still yields status 500, but with an empty body
            // text.
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // The envelope is built fresh for each request; no part of it is cached between calls or
        // shared with the other actions.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveFunctionFailedExecution dynamically generated Function
    /// Saves FunctionFailedExecution.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveFunctionFailedExecution Action.</returns>
    protected virtual Task<object> SaveFunctionFailedExecutionAsync(ActionPostRequestDto data)
    {
        // Default handler; overriding it in a derived controller is the only way to make this
        // action return anything but a 500.
        throw new NotImplementedException(message: "SaveFunctionFailedExecutionAsync");
    }

    /// <summary>
    /// Saves Function configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveFunction Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveFunction(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // Any exception thrown synchronously by the override before it returns a task also
            // lands in the catch, since the call itself sits inside the try.
            var actionResult = await this.SaveFunctionAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            // The message is sent as the response body as is, so whatever text the override's
            // exception carries is exposed to the client.
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // Items is a collection expression with one element, so consumers reading Collection.Items
        // always find exactly one entry on success.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveFunction dynamically generated Function
    /// Saves Function.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveFunction Action.</returns>
    protected virtual Task<object> SaveFunctionAsync(ActionPostRequestDto data)
    {
        // Throws on every call; the paired action converts it to a 500 whose body is
        // SaveFunctionAsync.
        throw new NotImplementedException(message: "SaveFunctionAsync");
    }

    /// <summary>
    /// Saves KeyVault configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveKeyVault Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveKeyVault(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // The handler receives the same ActionPostRequestDto instance the action was given;
            // nothing in this class reads or alters it.
            var actionResult = await this.SaveKeyVaultAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            // Because this catch returns directly, the Href and Version lookups below are skipped
            // on failure, so an error response carries no envelope.
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // A request whose display address is not a valid absolute URI would make the Uri
        // constructor throw; that exception is outside the try and is not turned into a 500 by
        // this action.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveKeyVault dynamically generated Function
    /// Saves KeyVault.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveKeyVault Action.</returns>
    protected virtual Task<object> SaveKeyVaultAsync(ActionPostRequestDto data)
    {
        // Default handler; override it to save the vault settings and return the object that
        // should appear as the single item's Data.
        throw new NotImplementedException(message: "SaveKeyVaultAsync");
    }

    /// <summary>
    /// Saves ResourceGroup configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveResourceGroup Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveResourceGroup(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // Only the awaited result flows onward; nothing else in the response depends on the
            // request body.
            var actionResult = await this.SaveResourceGroupAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            // Same 500 mapping as every other action in this class, so clients can treat errors
            // uniformly across resource kinds.
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveResourceGroup dynamically generated Function
    /// Saves Resource Group.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveResourceGroup Action.</returns>
    protected virtual Task<object> SaveResourceGroupAsync(ActionPostRequestDto data)
    {
        // Until overridden, a call yields a 500 whose body is SaveResourceGroupAsync.
        throw new NotImplementedException(message: "SaveResourceGroupAsync");
    }

    /// <summary>
    /// Save SQLManagedInstance configuration.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the Save SQLManagedInstance Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveSQLManagedInstance(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // The handler's name matches the action name plus Async, and that name is also the
            // text of the default exception message.
            var actionResult = await this.SaveSQLManagedInstanceAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            // A handler fault becomes a plain 500 with message text, not an ApiCollectionDto, so
            // callers must check the status before parsing the body as a collection.
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the Save SQLManagedInstance dynamically generated Function
    /// Save SQL Managed Instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the Save SQLManagedInstance Action.</returns>
    protected virtual Task<object> SaveSQLManagedInstanceAsync(ActionPostRequestDto data)
    {
        // Default handler; its message SaveSQLManagedInstanceAsync is exactly what a client
        // receives as the 500 body.
        throw new NotImplementedException(message: "SaveSQLManagedInstanceAsync");
    }

    /// <summary>
    /// Saves StorageBlobContainer configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveStorageBlobContainer Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveStorageBlobContainer(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // The awaited value is kept as is; no conversion or wrapping happens before it becomes
            // the item's Data.
            var actionResult = await this.SaveStorageBlobContainerAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // Version can be null when the assembly file carries no file version resource; the
        // envelope is still returned with a 200.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveStorageBlobContainer dynamically generated Function
    /// Save Blob Container.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveStorageBlobContainer Action.</returns>
    protected virtual Task<object> SaveStorageBlobContainerAsync(ActionPostRequestDto data)
    {
        // Override to perform the blob container save; leaving it unoverridden gives a 500 whose
        // body is SaveStorageBlobContainerAsync.
        throw new NotImplementedException(message: "SaveStorageBlobContainerAsync");
    }

    /// <summary>
    /// Saves StorageFileShare configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveStorageFileShare Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveStorageFileShare(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // Control returns to the framework while the handler awaits, and resumes here with its
            // result or its exception.
            var actionResult = await this.SaveStorageFileShareAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // The same three fields are filled for every action, so the response shape does not depend
        // on the resource kind.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveStorageFileShare dynamically generated Function
    /// Save File Share.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveStorageFileShare Action.</returns>
    protected virtual Task<object> SaveStorageFileShareAsync(ActionPostRequestDto data)
    {
        // Default handler; it always throws, and the paired action turns that into a 500 response.
        throw new NotImplementedException(message: "SaveStorageFileShareAsync");
    }

    /// <summary>
    /// Saves StorageQueue configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveStorageQueue Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveStorageQueue(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // A handler that returns its own ActionResult object is still wrapped as Data inside
            // the envelope, not returned as the response.
            var actionResult = await this.SaveStorageQueueAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // Href reflects the address of this request, so each action's response names the address
        // it was reached through.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveStorageQueue dynamically generated Function
    /// Save Queue.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveStorageQueue Action.</returns>
    protected virtual Task<object> SaveStorageQueueAsync(ActionPostRequestDto data)
    {
        // Not overridden, this produces a 500 with the body SaveStorageQueueAsync.
        throw new NotImplementedException(message: "SaveStorageQueueAsync");
    }

    /// <summary>
    /// Saves StorageAccount configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveStorageAccount Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveStorageAccount(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // Like every action here, it makes exactly one handler call per request, with no retry
            // on failure.
            var actionResult = await this.SaveStorageAccountAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // Built only after a successful handler call; the version lookup and URL formatting run
        // once per such request.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveStorageAccount dynamically generated Function
    /// Save Storage Account.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveStorageAccount Action.</returns>
    protected virtual Task<object> SaveStorageAccountAsync(ActionPostRequestDto data)
    {
        // Default handler; override it in a derived controller to return the storage account save
        // result.
        throw new NotImplementedException(message: "SaveStorageAccountAsync");
    }

    /// <summary>
    /// Saves WebJobContinuous configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveWebJobContinuous Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveWebJobContinuous(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // The two web job actions call separate handlers, so continuous and triggered jobs can
            // be overridden independently.
            var actionResult = await this.SaveWebJobContinuousAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        // Exceptions from GetVersionInfo or the Uri constructor here propagate out of the action
        // rather than becoming a 500 from the catch above.
        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveWebJobContinuous dynamically generated Function
    /// Saves Web Job (Continuous).
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveWebJobContinuous Action.</returns>
    protected virtual Task<object> SaveWebJobContinuousAsync(ActionPostRequestDto data)
    {
        // Left unoverridden, a call returns a 500 whose body is SaveWebJobContinuousAsync.
        throw new NotImplementedException(message: "SaveWebJobContinuousAsync");
    }

    /// <summary>
    /// Saves WebJobTriggered configuration for the instance.
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveWebJobTriggered Action.</returns>
	[HttpPost]
    private async Task<ActionResult<ApiCollectionDto>> SaveWebJobTriggered(ActionPostRequestDto data)
    {
        object result;
        try
        {
            // The handler's result is awaited once and stored; it is not inspected for success or
            // failure, so any returned object counts as success.
            var actionResult = await this.SaveWebJobTriggeredAsync(data);
            result = actionResult;
        }
        catch (Exception exception)
        {
            // Handler failures never reach the framework's own exception handling, because this
            // catch returns a 500 result instead of rethrowing.
            return this.StatusCode(statusCode: 500, exception.Message);
        }

        var response = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = [new ItemDto { Data = result }],
                Href = new System.Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).FileVersion
            }
        };

        return this.Ok(response);
    }

    /// <summary>
    /// Called from the SaveWebJobTriggered dynamically generated Function
    /// Saves Web Job (Triggered).
    /// </summary>
    /// <param name="data">ActionPostRequestDto</param>
    /// <returns>The status for performing the SaveWebJobTriggered Action.</returns>
    protected virtual Task<object> SaveWebJobTriggeredAsync(ActionPostRequestDto data)
    {
        // Default handler; the paired action catches this and answers 500 with the body
        // SaveWebJobTriggeredAsync.
        throw new NotImplementedException(message: "SaveWebJobTriggeredAsync");
    }
}
