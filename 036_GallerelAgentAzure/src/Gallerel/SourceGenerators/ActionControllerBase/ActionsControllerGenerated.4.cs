/*
 * Builds the edit-action responses for thirteen kinds of resource, and every action follows the
 * same steps. It fetches a view model by resource and application name and wraps it as the single
 * item of an ApiCollectionDto. That collection also carries a template list, the request URL and
 * an assembly file version, and the action returns it with status 200. Any exception thrown while
 * fetching the view model becomes a 500 response that carries only the exception message. Each
 * action is paired with a virtual save method that takes an ActionPostRequestDto and throws unless
 * a subclass overrides it. The actions share no fields and read only the current request's
 * HttpContext, so they need no particular call order.
 */
using System.Diagnostics;
using System.Reflection;

using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;

namespace Gallerel.SourceGenerators.ActionControllerBase;

/// <summary>
/// Defines the base class used for processing actions in the Gallerel system.
/// </summary>
public abstract partial class ActionsControllerGenerated : ActionsControllerBase
{

    #region APIManagementServiceLoggerEdit

	/// <summary>
	/// Retrieves the view model for the API Management Service logger edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> APIManagementServiceLoggerEdit(string resourceName , string applicationName)
	{
        // Declared outside the try so the value stays in scope afterwards; the catch always
        // returns, so every path that reaches the response builder has assigned it.
        object viewModel;
        // Only the view model fetch is guarded. If the template lookup, URL parsing or version
        // reading below throws, this method does not turn it into a 500, and the exception
        // propagates to the caller.
        try
        {
            // Both names are passed on unchanged, with no null or empty check here. If the fetch
            // throws, the caller gets a 500; if it returns null, the caller gets a 200 whose
            // single item has null Data.
            viewModel = await GetAPIManagementServiceLoggerEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Any exception type is caught, including one raised inside the awaited task. The
            // response body is only the message text, so no stack trace or inner exception reaches
            // the client.
            return StatusCode(500, ex.Message);
        }
		// Always false in this action, and passed as the second argument to GetTemplates, so every
		// template request made here uses the same mode.
		var useTemplatesAsInlineDATA = false;

		// The response is one collection holding exactly one item, so a client reads the view
		// model from the first Items entry and the templates from Template.
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "API Management Service - Logger_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		// Ok wraps the DTO in a 200 result, while the earlier path returns the 500 result instead;
		// both convert to the ActionResult<ApiCollectionDto> return type.
		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the API Management Service logger edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveAPIManagementServiceLoggerEditAsync(ActionPostRequestDto data)
    {
		// A subclass supplies the real save by overriding this method. The exception message is
		// the method's own name, which shows which save was called without an override.
		throw new NotImplementedException("SaveAPIManagementServiceLoggerEditAsync");
	} 
    #endregion
    #region AppRegistrationEdit

	/// <summary>
	/// Retrieves the view model for the App Registration edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> AppRegistrationEdit(string resourceName , string applicationName)
	{
        // Left unassigned until the fetch succeeds; the compiler accepts its use below only
        // because the catch block ends in a return.
        object viewModel;
        try
        {
            // Because the call is awaited, an exception from a faulted task surfaces here inside
            // the try, and is not left unobserved on a task nobody waits for.
            viewModel = await GetAppRegistrationEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // On this path the client gets a plain string body rather than an ApiCollectionDto, so
            // it must check the status code before reading Collection.
            return StatusCode(500, ex.Message);
        }
		var useTemplatesAsInlineDATA = false;

		// Href comes from GetDisplayUrl, which joins the scheme, host, path base, path and query
		// string of the current request. The collection therefore points back at the exact URL
		// that was requested, query included, parsed as an absolute Uri.
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "App Registration_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		// Reached only after the view model, templates, URL and version have all been obtained
		// without an exception.
		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the App Registration edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveAppRegistrationEditAsync(ActionPostRequestDto data)
    {
		// Calling this base version throws at once, before any task is created, so the caller sees
		// the exception at the call site rather than when awaiting.
		throw new NotImplementedException("SaveAppRegistrationEditAsync");
	} 
    #endregion
    #region ApplicationInsightsEdit

	/// <summary>
	/// Retrieves the view model for the Application Insights edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> ApplicationInsightsEdit(string resourceName , string applicationName)
	{
        // Typed as object because the fetch result goes straight into ItemDto.Data without being
        // inspected, so any view model shape passes through.
        object viewModel;
        try
        {
            // resourceName and applicationName are forwarded as a pair, in that order, to the
            // fetch method that matches this action.
            viewModel = await GetApplicationInsightsEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Returning here skips the whole response builder, so a failed fetch never reads the
            // request URL or the assembly version.
            return StatusCode(500, ex.Message);
        }
		// Kept as a local rather than passed inline, but no branch here ever sets it to anything
		// but false.
		var useTemplatesAsInlineDATA = false;

		// GetType returns the runtime type, which is the concrete subclass. Version is therefore
		// read from the file version resource of the assembly that defines that subclass, not from
		// this base class's assembly when the two differ.
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "Application Insights_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		// The status here is 200 whatever the view model contains; only an exception from the
		// fetch produces 500.
		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the Application Insights edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveApplicationInsightsEditAsync(ActionPostRequestDto data)
    {
		// The ActionPostRequestDto is never read in this base version, so an override receives the
		// posted data untouched.
		throw new NotImplementedException("SaveApplicationInsightsEditAsync");
	} 
    #endregion
    #region CertificateEdit

	/// <summary>
	/// Retrieves the view model for the Certificate edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> CertificateEdit(string resourceName , string applicationName)
	{
        // No default value is given, so the only way past the try is a completed fetch.
        object viewModel;
        try
        {
            // The fetch is awaited directly, so this action holds no lock or shared state while
            // waiting, and concurrent requests each get their own local view model.
            viewModel = await GetCertificateEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // For example, a fetch that throws with the Message "not found" gives status 500 with
            // the body "not found".
            return StatusCode(500, ex.Message);
        }
		// The second GetTemplates argument is the same false value in every action, so actions
		// differ only in the template names they request.
		var useTemplatesAsInlineDATA = false;

		// Template names are passed in a fixed order: the shared "_CommonScripts" first and this
		// resource's "Certificate_Edit" last. Across these actions the lists differ only in the
		// names after the common entry.
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "Certificate_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		// The same DTO shape is returned for every resource kind, so one client routine can read
		// any of these responses.
		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the Certificate edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveCertificateEditAsync(ActionPostRequestDto data)
    {
		// Overrides should return a Task<object>; the base version produces no task at all.
		throw new NotImplementedException("SaveCertificateEditAsync");
	} 
    #endregion
    #region CosmosDBScriptEdit

	/// <summary>
	/// Retrieves the view model for the Cosmos DB script edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> CosmosDBScriptEdit(string resourceName , string applicationName)
	{
        // The view model is built fresh for each request and is never cached on the controller.
        object viewModel;
        try
        {
            // The fetch keeps the script-level resource separate from the Cosmos DB account
            // resource handled further down, with its own fetch and template name.
            viewModel = await GetCosmosDBScriptEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The catch sits inside the action, so the exception never reaches any exception
            // filter or middleware.
            return StatusCode(500, ex.Message);
        }
		var useTemplatesAsInlineDATA = false;

		// Data holds the view model as object, so its serialized shape is whatever the fetch
		// method returned; this method adds no fields of its own.
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "Cosmos DB - Script_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		// Returning the typed DTO through Ok lets content negotiation choose the output format.
		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the Cosmos DB script edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveCosmosDBScriptEditAsync(ActionPostRequestDto data)
    {
		// Each resource kind has its own save method, so a subclass can override only the saves it
		// supports and leave the rest throwing.
		throw new NotImplementedException("SaveCosmosDBScriptEditAsync");
	} 
    #endregion
    #region CosmosDBEdit

	/// <summary>
	/// Retrieves the view model for the Cosmos DB edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> CosmosDBEdit(string resourceName , string applicationName)
	{
        object viewModel;
        try
        {
            // Resource and application names reach the fetch method exactly as they arrived.
            viewModel = await GetCosmosDBEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The status code is the literal 500, so every fetch failure looks the same to the
            // client whatever the exception type.
            return StatusCode(500, ex.Message);
        }
		var useTemplatesAsInlineDATA = false;

		// Template uses "Cosmos DB_Edit". It must differ from the "Cosmos DB - Script_Edit" name
		// above, or the two Cosmos DB actions would render with the same template.
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "Cosmos DB_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		// The Href in this response always matches the URL of the request that produced it.
		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the Cosmos DB edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveCosmosDBEditAsync(ActionPostRequestDto data)
    {
		// An override must handle the posted data for Cosmos DB itself, not for Cosmos DB scripts,
		// which have their own save.
		throw new NotImplementedException("SaveCosmosDBEditAsync");
	} 
    #endregion
    #region DataFactoryPipelineEdit

	/// <summary>
	/// Retrieves the view model for the Data Factory pipeline edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> DataFactoryPipelineEdit(string resourceName , string applicationName)
	{
        // Same fetch-then-build pattern as every other action, so a change to the pattern has to
        // be made in all thirteen regions to keep responses consistent.
        object viewModel;
        try
        {
            // Only the fetch method name and the template list set this action apart from the
            // others.
            viewModel = await GetDataFactoryPipelineEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // A Data Factory fetch error is reported exactly like any other resource's error, as
            // the bare message with status 500.
            return StatusCode(500, ex.Message);
        }
		var useTemplatesAsInlineDATA = false;

		// Unlike the other actions, this one requests five templates. It passes "_CommonScripts",
		// then three names starting with "#", then "Data Factory Pipeline_Edit", in that order, to
		// GetTemplates.
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "#DataFactoryScripts", "#DataFactoryHeader", "#DataFactoryPipelineHeader", "Data Factory Pipeline_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		// The response carries all five requested templates alongside the single view model item.
		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the Data Factory pipeline edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveDataFactoryPipelineEditAsync(ActionPostRequestDto data)
    {
		// The thrown message names this exact method, so a missing override is easy to trace from
		// a log.
		throw new NotImplementedException("SaveDataFactoryPipelineEditAsync");
	} 
    #endregion
    #region EventHubEdit

	/// <summary>
	/// Retrieves the view model for the Event Hub edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> EventHubEdit(string resourceName , string applicationName)
	{
        object viewModel;
        try
        {
            // As in the other actions, no validation happens before the fetch, so any rule about
            // the names is enforced by the fetch method.
            viewModel = await GetEventHubEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The message is returned as-is and is not localized or filtered here.
            return StatusCode(500, ex.Message);
        }
		var useTemplatesAsInlineDATA = false;

		// Version is read from disk on every request through FileVersionInfo, because this method
		// caches nothing between calls.
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "Event Hub_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		// Ends the success path; no headers are added beyond what Ok sets.
		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the Event Hub edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveEventHubEditAsync(ActionPostRequestDto data)
    {
		// The data parameter is not checked for null before the throw.
		throw new NotImplementedException("SaveEventHubEditAsync");
	} 
    #endregion
    #region FunctionEdit

	/// <summary>
	/// Retrieves the view model for the Function edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> FunctionEdit(string resourceName , string applicationName)
	{
        object viewModel;
        try
        {
            // The function resource is fetched with the same two names as every other kind.
            viewModel = await GetFunctionEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The caller cannot tell a missing function from any other failure, because only the
            // message text differs.
            return StatusCode(500, ex.Message);
        }
		var useTemplatesAsInlineDATA = false;

		// Template uses "_CommonScripts" and "Function_Edit", the same two-entry layout as most
		// actions.
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "Function_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		// The success response differs from the other actions' only in the view model and the
		// template name.
		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the Function edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveFunctionEditAsync(ActionPostRequestDto data)
    {
		// This base save is never invoked from these actions, which only read; saving happens only
		// through overrides.
		throw new NotImplementedException("SaveFunctionEditAsync");
	} 
    #endregion
    #region KeyVaultEdit

	/// <summary>
	/// Retrieves the view model for the Key Vault edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> KeyVaultEdit(string resourceName , string applicationName)
	{
        object viewModel;
        try
        {
            // The fetched view model is returned to the client as-is, so whatever fields the fetch
            // method includes for a Key Vault end up in the response.
            viewModel = await GetKeyVaultEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // As elsewhere, the 500 body is the exception message.
            return StatusCode(500, ex.Message);
        }
		var useTemplatesAsInlineDATA = false;

		// Template list is "_CommonScripts" followed by "Key Vault_Edit".
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "Key Vault_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the Key Vault edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveKeyVaultEditAsync(ActionPostRequestDto data)
    {
		// Overriding makes Key Vault edits savable without touching the read path above.
		throw new NotImplementedException("SaveKeyVaultEditAsync");
	} 
    #endregion
    #region SQLManagedInstanceEdit

	/// <summary>
	/// Retrieves the view model for the SQL Managed Instance edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> SQLManagedInstanceEdit(string resourceName , string applicationName)
	{
        object viewModel;
        try
        {
            // Resource and application name select which SQL Managed Instance view model the fetch
            // method returns.
            viewModel = await GetSQLManagedInstanceEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // The exception is not logged before returning, so the response body is the only place
            // this failure is recorded.
            return StatusCode(500, ex.Message);
        }
		var useTemplatesAsInlineDATA = false;

		// Template list is "_CommonScripts" followed by "SQL Managed Instance_Edit".
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "SQL Managed Instance_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the SQL Managed Instance edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveSQLManagedInstanceEditAsync(ActionPostRequestDto data)
    {
		// Each save throws independently, so overriding one leaves every other save still
		// throwing.
		throw new NotImplementedException("SaveSQLManagedInstanceEditAsync");
	} 
    #endregion
    #region StorageBlobContainerEdit

	/// <summary>
	/// Retrieves the view model for the Storage blob container edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> StorageBlobContainerEdit(string resourceName , string applicationName)
	{
        object viewModel;
        try
        {
            // The blob container action has its own fetch and template, separate from the file
            // share action below even though both are storage resources.
            viewModel = await GetStorageBlobContainerEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // A 500 here means only that the view model fetch threw.
            return StatusCode(500, ex.Message);
        }
		var useTemplatesAsInlineDATA = false;

		// Template list is "_CommonScripts" followed by "Storage - Blob Container_Edit".
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "Storage - Blob Container_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the Storage blob container edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveStorageBlobContainerEditAsync(ActionPostRequestDto data)
    {
		// An override receives the posted ActionPostRequestDto for the blob container edit.
		throw new NotImplementedException("SaveStorageBlobContainerEditAsync");
	} 
    #endregion
    #region StorageFileShareEdit

	/// <summary>
	/// Retrieves the view model for the Storage file share edit action and returns it together with its templates.
	/// </summary>
	/// <param name="resourceName">The name of the resource the action is for.</param>
	/// <param name="applicationName">The name of the application associated with the resource.</param>
	/// <returns>An OK result with an <see cref="ApiCollectionDto"/> holding the view model, or status code 500 with the error message if the view model could not be retrieved.</returns>
	private async Task<ActionResult<ApiCollectionDto>> StorageFileShareEdit(string resourceName , string applicationName)
	{
        object viewModel;
        try
        {
            // The file share view model comes from its own fetch method with the same two names.
            viewModel = await GetStorageFileShareEditViewModelAsync(resourceName, applicationName);
        }
        catch (Exception ex)
        {
            // Same 500-with-message result as every other action.
            return StatusCode(500, ex.Message);
        }
		var useTemplatesAsInlineDATA = false;

		// Template list is "_CommonScripts" followed by "Storage - File Share_Edit", which must
		// stay distinct from the blob container's template name.
		var result = new ApiCollectionDto()
		{
			Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto()
			{
				Items = [new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto() { Data = viewModel }],
				Template = GetTemplates(["_CommonScripts", "Storage - File Share_Edit"], useTemplatesAsInlineDATA),
				Href = new Uri(HttpContext.Request.GetDisplayUrl()),
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
			}
		};

		// Returns the single-item collection with its templates, URL and version.
		return Ok(result);
	}

	/// <summary>
	/// Saves the data posted from the Storage file share edit action.
	/// </summary>
	/// <remarks>The base implementation throws <see cref="NotImplementedException"/>.</remarks>
	/// <param name="data">The data posted from the action.</param>
	/// <returns>A task whose result is the outcome of the save.</returns>
	protected virtual Task<object> SaveStorageFileShareEditAsync(ActionPostRequestDto data)
    {
		// Without an override, posting a file share edit ends in this exception.
		throw new NotImplementedException("SaveStorageFileShareEditAsync");
	} 
    #endregion
}
