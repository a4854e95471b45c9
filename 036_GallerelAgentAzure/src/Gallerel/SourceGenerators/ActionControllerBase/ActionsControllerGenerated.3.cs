/*
 * For each resource view, two members work as a pair: a subclass-supplied abstract loader turns a
 * resource name and an application name into a view model, and a private method awaits that loader
 * and wraps its result in an ApiCollectionDto. The response carries the file version of the
 * concrete controller's assembly, the absolute URL of the current request, a single item holding
 * the view model, and the templates returned by the inherited GetTemplates. The list passed to
 * GetTemplates always starts with "_CommonScripts". Only the loader call is guarded, and any
 * exception it throws becomes a 500 response. Each view also has a virtual save hook that throws
 * NotImplementedException until a subclass overrides it.
 */
namespace Gallerel.SourceGenerators.ActionControllerBase;

using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using static System.Net.Mime.MediaTypeNames;

/// <summary>
/// The generated ActionsControllerBase.
/// </summary>
public abstract class ActionsControllerGenerated : Libraries.Agent.Controllers.ActionsControllerBase
{
    #region Generated Save/Load/Execute/Action methods

    #region 'EventHubDetails'

    /// <summary>
    /// The subclass returns the view model object, which is stored untouched as the single item's
    /// Data, so its shape is whatever the event hub templates expect. Both names are forwarded
    /// exactly as received, with no null or empty checks here.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetEventHubDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Runs in two phases: it awaits the loader, and only if that succeeds does it assemble the
    /// collection, so a failed load never yields a partly filled response.
    /// </summary>
    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> EventHubDetails(string resourceName, string applicationName)
    {
        // The key pairs a display name with a view suffix. It is listed after "_CommonScripts",
        // and that list order is the order passed to GetTemplates.
        var templateName = "Event Hub_Details";
        object viewModel;

        try
        {
            // The call sits inside the try, so an exception thrown before the task is returned and
            // a faulted task both reach the catch below.
            viewModel = await GetEventHubDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The catch is untyped, so cancellation and every other failure map to the same 500.
            // Only the exception message goes back as the body, without its type or stack trace.
            return this.StatusCode(500, ex.Message);
        }

        // Passed straight to GetTemplates; every view in this class passes false.
        var embedResults = false;
        // Built outside the try, so a failure in the version lookup, the URL parse or GetTemplates
        // propagates instead of becoming the 500 above. Version comes from GetType(), the concrete
        // subclass, so it is that assembly's file version rather than this base class's. Href is
        // the absolute request URL from GetDisplayUrl, query string included.
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        // Returns 200 with the DTO as its body. The view model is never inspected, so a null model
        // is still sent as the item's Data.
        return Ok(responseDto);
    }

    /// <summary>
    /// Not abstract, so subclasses need not implement it. Calling the default throws
    /// NotImplementedException whose message is the method name.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveEventHubDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveEventHubDetailsAsync));

    #endregion

    #region 'FunctionDetails'

    /// <summary>
    /// Same contract as the other loaders: given the two names, it returns the object for the
    /// function details templates, and anything it throws becomes the 500 in FunctionDetails.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetFunctionDetailsViewModelAsync(string resourceName, string applicationName);

    /// <summary>
    /// Same flow as EventHubDetails; only the loader and the template key differ.
    /// </summary>
    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> FunctionDetails(string resourceName, string applicationName)
    {
        // Passed verbatim to GetTemplates as this view's key.
        var templateName = "Function_Details";
        object viewModel;

        try
        {
            viewModel = await GetFunctionDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The 500 returns before any response DTO is built or any template lookup runs.
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        // The collection always holds exactly one item, which wraps the model returned by the
        // loader.
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// Throws until overridden, with the method name as the exception message.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveFunctionDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveFunctionDetailsAsync));

    #endregion

    #region 'KeyVaultDetails'

    /// <summary>
    /// Returns the model for the key vault details view; whatever it throws becomes a 500 in
    /// KeyVaultDetails.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetKeyVaultDetailsViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> KeyVaultDetails(string resourceName, string applicationName)
    {
        // The literal, space included, is what reaches GetTemplates; it does not have to match the
        // region or method name.
        var templateName = "Key Vault_Details";
        object viewModel;

        try
        {
            viewModel = await GetKeyVaultDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // As in the other views, the error body is the raw exception message.
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        // The assembly version is read again from the file at Location on every request, because
        // nothing here caches it.
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// The default throws NotImplementedException; a subclass must override it before saving key
    /// vault details can work.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveKeyVaultDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveKeyVaultDetailsAsync));

    #endregion

    #region 'ResourceGroupDetails'

    /// <summary>
    /// Loader for the resource group details view, called once per request.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetResourceGroupDetailsViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> ResourceGroupDetails(string resourceName, string applicationName)
    {
        // Another display-name key with the "_Details" suffix, listed second after the shared
        // scripts.
        var templateName = "Resource Group_Details";
        object viewModel;

        try
        {
            viewModel = await GetResourceGroupDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The loader's failure is turned into a result here rather than rethrown, so it never
            // reaches the framework's own exception handling.
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        // Href mirrors the incoming request, so the item is reported under whatever URL reached
        // this controller.
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// Throws NotImplementedException unless a subclass overrides it.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveResourceGroupDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveResourceGroupDetailsAsync));

    #endregion

    #region 'SQLManagedInstanceDetails'

    /// <summary>
    /// Loader for the SQL managed instance details view.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetSQLManagedInstanceDetailsViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> SQLManagedInstanceDetails(string resourceName, string applicationName)
    {
        // The display name keeps its spaces and is followed by the "_Details" suffix.
        var templateName = "SQL Managed Instance_Details";
        object viewModel;

        try
        {
            viewModel = await GetSQLManagedInstanceDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Returns 500 with the message; nothing is logged in this method.
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        // The template list has two entries: the shared scripts, then this view's key.
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// The default save hook throws, with its own name as the message.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveSQLManagedInstanceDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveSQLManagedInstanceDetailsAsync));

    #endregion

    #region 'StorageQueueDetails'

    /// <summary>
    /// Loader for the storage queue details view.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetStorageQueueDetailsViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> StorageQueueDetails(string resourceName, string applicationName)
    {
        // The key keeps its " - " separator between "Storage" and "Queue" and is passed verbatim.
        var templateName = "Storage - Queue_Details";
        object viewModel;

        try
        {
            viewModel = await GetStorageQueueDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Same error mapping as the other views.
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        // The response shape matches every other view: version, request URL, one item and the
        // templates.
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// Throws until overridden.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveStorageQueueDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveStorageQueueDetailsAsync));

    #endregion

    #region 'StorageAccountDetails'

    /// <summary>
    /// Loader for the storage account details view.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetStorageAccountDetailsViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> StorageAccountDetails(string resourceName, string applicationName)
    {
        // Unlike the queue key above, this one has no " - " part.
        var templateName = "Storage Account_Details";
        object viewModel;

        try
        {
            viewModel = await GetStorageAccountDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// The default throws NotImplementedException named after this method.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveStorageAccountDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveStorageAccountDetailsAsync));

    #endregion

    #region 'WebJobContinuousDetails'

    /// <summary>
    /// Loader for the continuous web job details view; the triggered view has its own loader and
    /// key.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetWebJobContinuousDetailsViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> WebJobContinuousDetails(string resourceName, string applicationName)
    {
        // Key for continuous web jobs; the triggered key differs only in the word after " - ".
        var templateName = "Web Job - Continuous_Details";
        object viewModel;

        try
        {
            viewModel = await GetWebJobContinuousDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// Throws until a subclass overrides it.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveWebJobContinuousDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveWebJobContinuousDetailsAsync));

    #endregion

    #region 'WebJobTriggeredDetails'

    /// <summary>
    /// Loader for the triggered web job details view.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetWebJobTriggeredDetailsViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> WebJobTriggeredDetails(string resourceName, string applicationName)
    {
        // Counterpart of the continuous web job key above.
        var templateName = "Web Job - Triggered_Details";
        object viewModel;

        try
        {
            viewModel = await GetWebJobTriggeredDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// Throws NotImplementedException named after this method.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveWebJobTriggeredDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveWebJobTriggeredDetailsAsync));

    #endregion

    #region 'WebSiteFunctionAppDetails'

    /// <summary>
    /// Loader for the function app form of the web site view; its model fills the shared web site
    /// templates below.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetWebSiteFunctionAppDetailsViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> WebSiteFunctionAppDetails(string resourceName, string applicationName)
    {
        // No single template key is declared here; the template names are written inline in the
        // list.
        object viewModel;

        try
        {
            viewModel = await GetWebSiteFunctionAppDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        // The list has three templates instead of two: the shared scripts, then "#WebSiteHeader"
        // and "#WebSiteDetails". The trailing comma in the collection expression is legal and adds
        // no entry, so this list equals the web app view's.
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", "#WebSiteHeader", "#WebSiteDetails", ], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// Throws until overridden.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveWebSiteFunctionAppDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveWebSiteFunctionAppDetailsAsync));

    #endregion

    #region 'WebSiteWebAppDetails'

    /// <summary>
    /// Loader for the web app form of the web site view.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetWebSiteWebAppDetailsViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> WebSiteWebAppDetails(string resourceName, string applicationName)
    {
        object viewModel;

        try
        {
            viewModel = await GetWebSiteWebAppDetailsViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        // Sends the same three template names as WebSiteFunctionAppDetails, so the two views
        // differ only in which loader fills the item.
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", "#WebSiteHeader", "#WebSiteDetails"], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// Throws NotImplementedException named after this method.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveWebSiteWebAppDetailsAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveWebSiteWebAppDetailsAsync));

    #endregion

    #region 'APIManagementServiceAPIEdit'

    /// <summary>
    /// Loader for the API edit view of an API management service. The action that uses it only
    /// loads and returns; nothing here calls the matching save hook.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetAPIManagementServiceAPIEditViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> APIManagementServiceAPIEdit(string resourceName, string applicationName)
    {
        // The key ends in "_Edit" rather than "_Details"; otherwise the flow is the same as in the
        // details views.
        var templateName = "API Management Service - API_Edit";
        object viewModel;

        try
        {
            viewModel = await GetAPIManagementServiceAPIEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// Throws until overridden.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveAPIManagementServiceAPIEditAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveAPIManagementServiceAPIEditAsync));

    #endregion

    #region 'APIManagementServiceCertificateEdit'

    /// <summary>
    /// Loader for the certificate edit view of an API management service.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<object> GetAPIManagementServiceCertificateEditViewModelAsync(string resourceName, string applicationName);

    private async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<ApiCollectionDto>> APIManagementServiceCertificateEdit(string resourceName, string applicationName)
    {
        // Edit key for certificates, passed verbatim after the shared scripts.
        var templateName = "API Management Service - Certificate_Edit";
        object viewModel;

        try
        {
            viewModel = await GetAPIManagementServiceCertificateEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The error path is the same as in every other view.
            return this.StatusCode(500, ex.Message);
        }

        var embedResults = false;
        // One item, two templates, with the version and URL built as elsewhere.
        var responseDto = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion,
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Items = [new() { Data = viewModel }],
                Template = GetTemplates(["_CommonScripts", templateName], embedResults)
            }
        };

        return Ok(responseDto);
    }

    /// <summary>
    /// The last save hook; like the others, it throws NotImplementedException named after itself
    /// until a subclass overrides it.
    /// </summary>
    protected virtual System.Threading.Tasks.Task<object> SaveAPIManagementServiceCertificateEditAsync(ActionPostRequestDto data) => throw new NotImplementedException(nameof(SaveAPIManagementServiceCertificateEditAsync));

    #endregion
    #endregion
}
