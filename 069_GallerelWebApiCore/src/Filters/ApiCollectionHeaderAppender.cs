/*
 * After each action, adds an X-ApiCollection-Response header set to true when the result is an
 * ObjectResult carrying an ApiCollection, and leaves every other result unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebAPICore.Filters;

public class ApiCollectionHeaderAppender : ActionFilterAttribute
{
  public override void OnActionExecuted(ActionExecutedContext context)
  {
    if (context.Result is ObjectResult objectResult && objectResult.Value is ApiCollection)
    {
      context.HttpContext.Response.Headers.Append("X-ApiCollection-Response", "true");
    }

    base.OnActionExecuted(context);
  }
}
