/*
 * Lets an action run only when the EnableAiForBizTalk flag is on, as parsed by AiSettings from the
 * AI system parameter. Otherwise it sets a 403 ApiCollection result instead of calling the action.
 * A failure while reading the flag is logged and also answered with 403.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.SystemParameters;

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
    // Because next() runs inside this try, an exception escaping the action pipeline is also
    // caught and answered with the same 403 as a failed flag check.
    try
    {
      if (this.IsFeatureEnabled())
      {
        await next();
        return;
      }

      var apiCollection = ApiCollectionHelper.GetApiCollection(
        403,
        "The BizTalk AI feature (EnableAiForBizTalk) is not enabled.",
        null);
      context.Result = new ObjectResult(apiCollection) { StatusCode = 403 };
    }
    catch (Exception ex)
    {
      this._logger.LogWarning(ex, "Failed to validate EnableAiForBizTalk feature flag; denying access");
      var apiCollectionException = ApiCollectionHelper.GetApiCollection(
        403,
        "Unable to verify BizTalk AI feature flag.",
        null);
      context.Result = new ObjectResult(apiCollectionException) { StatusCode = 403 };
    }
  }

  private bool IsFeatureEnabled()
  {
    // A missing parameter passes a null value to AiSettings.Parse.
    var aiParameter = this._systemParameterManager.GetByKey("AI");
    var settings = AiSettings.Parse(aiParameter?.Value);
    return settings.Flags.EnableAiForBizTalk;
  }
}
