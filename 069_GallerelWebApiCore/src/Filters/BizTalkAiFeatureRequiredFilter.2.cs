/*
 * Lets the action run only when the EnableAiForBizTalk flag, parsed from the "AI" system
 * parameter, is set. When the flag is off, the filter sets a 403 ObjectResult that carries an
 * ApiCollection error, and the action never executes. If reading or parsing the parameter throws,
 * the filter logs a warning and answers 403 the same way.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Filters;

public sealed class BizTalkAiFeatureRequiredFilter : IAsyncActionFilter
{
	private readonly ILogger<BizTalkAiFeatureRequiredFilter> _logger;
	private readonly SystemParameterManager _systemParameterManager;

	public BizTalkAiFeatureRequiredFilter(
		ILogger<BizTalkAiFeatureRequiredFilter> logger,
		SystemParameterManager systemParameterManager)
	{
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		_systemParameterManager = systemParameterManager ?? throw new ArgumentNullException(nameof(systemParameterManager));
	}

	public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
	{
		try
		{
			if (IsFeatureEnabled())
			{
				await next();
				return;
			}
			else
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "The BizTalk AI feature (EnableAiForBizTalk) is not enabled.");

				context.Result = new ObjectResult(apiCollection)
				{
					StatusCode = StatusCodes.Status403Forbidden
				};
			}
		}
		catch (Exception ex)
		{
			// The filter fails closed. A flag that cannot be read denies the request instead of
			// running the action, and the message differs from the disabled case.
			_logger.LogWarning(ex, "Failed to validate EnableAiForBizTalk feature flag; denying access");

			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Unable to verify BizTalk AI feature flag.");

			context.Result = new ObjectResult(apiCollection)
			{
				StatusCode = StatusCodes.Status403Forbidden
			};

			return;
		}
	}

	private bool IsFeatureEnabled()
	{
		var aiParameter = _systemParameterManager.GetByKey("AI");
		// When no "AI" parameter exists, Parse is given null, so the flags it returns decide
		// whether that case counts as enabled.
		var aiSettings = SystemParameters.AiSettings.Parse(aiParameter?.Value);

		return aiSettings.Flags.EnableAiForBizTalk;
	}
}
