using LazyCache;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.WebApiCore.ContractResolvers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Buffers;

namespace Gallerel.WebAPICore.Filters;

/// <summary>
/// Clears the model state when it is invalid, so the default model state validation does not answer the request.
/// </summary>
public class DisableDefaultModelStateValidation : ActionFilterAttribute
{
	/// <summary>
	/// Summary:
	///     Called before the action method is invoked.
	///
	/// Parameters:
	///   context:
	///     The context for the action.
	/// </summary>
	public override void OnActionExecuting(ActionExecutingContext context)
	{
		// Clearing errors lets the action run and report its own validation errors instead of the
		// automatic bad-request reply.
		if (context.ModelState.IsValid == false)
		{
			context.ModelState.Clear();
		}
	}
}

/// <summary>
/// Ensures that very long values are not truncated.
/// </summary>
public class WebApiCustomContractResolver : ActionFilterAttribute
{
	/// <summary>
	/// Summary:
	///     Called before the action result is executed.
	///
	/// Parameters:
	///   context:
	///     The context for the action.
	/// </summary>
	public override void OnResultExecuting(ResultExecutingContext context)
	{
		var lazyCache = context.HttpContext.RequestServices.GetService<IAppCache>();
		var connectionStrings = context.HttpContext.RequestServices.GetService<IOptionsSnapshot<ConnectionStringsSettingsModel>>();

		// Missing connection string options throw before the result is written.
		ArgumentNullException.ThrowIfNull(connectionStrings, "configuration");

		// The connection string is read but not passed on to the formatter.
		var connectionString = connectionStrings.Value.GallerelConfigDatabaseConnectionString;

		if (context.Result is ObjectResult browsedLogMessagesObject)
		{
			// A new resolver and formatter are built per result, using the shared cache from
			// request services.
			var customSettings = new JsonSerializerSettings()
			{
					ContractResolver = new WebApiContractResolver(lazyCache!)
			};
			// Clearing the formatters forces this Newtonsoft formatter for every object result,
			// overriding content negotiation.
			browsedLogMessagesObject.Formatters.Clear();
			browsedLogMessagesObject.Formatters.Add(new NewtonsoftJsonOutputFormatter(
					customSettings, ArrayPool<char>.Shared, new MvcOptions(), new MvcNewtonsoftJsonOptions()));
		}

		base.OnResultExecuting(context);
	}
}
