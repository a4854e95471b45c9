/*
 * Runs before actions that address a C4 diagram. It reads the id through C4DiagramRoute, loads the
 * model from C4DiagramRepository and stores it in HttpContext.Items under ResolvedDiagramItemKey.
 * It stores it even when null, so the action can reuse the lookup without a second query. The
 * restricted-sets override is consulted first and then the parent set's accessibility, both
 * through the security service. A failed check short-circuits with a 403 ApiCollection result.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebAPICore.Filters;

/// <summary>
/// Resolves the targeted C4 diagram once and denies access when its parent diagram set is
/// not accessible, unless restricted diagram sets may be included for this request.
/// </summary>
public sealed class C4DiagramAccessRequiredFilter : IAsyncActionFilter
{
  /// <summary>
  /// HttpContext.Items key for the resolved model.
  /// </summary>
  public const string ResolvedDiagramItemKey = "C4:ResolvedDiagram";

  private readonly C4DiagramRepository _repository;
  private readonly IC4DiagramSetSecurityService _securityService;

  public C4DiagramAccessRequiredFilter(C4DiagramRepository repository, IC4DiagramSetSecurityService securityService)
  {
    _repository = repository;
    _securityService = securityService;
  }

  public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
  {
    // Requests without a numeric diagram id run untouched, and nothing is stored in Items.
    if (!C4DiagramRoute.TryGetDiagramId(context.RouteData, out int diagramId))
    {
      await next();
      return;
    }

    C4DiagramModel? model = await _repository.GetByIdAsync(diagramId);

    // Unknown ids fall through to the action, which owns that response.
    context.HttpContext.Items[ResolvedDiagramItemKey] = model;
    // The includeRestricted flag is passed to the security service, which decides whether the
    // override applies. The override is consulted only when a model was found.
    if (model is null || _securityService.CanIncludeRestrictedC4DiagramSets(IsIncludeRestrictedRequested(context)))
    {
      await next();
      return;
    }

    bool accessible = await _securityService.IsC4DiagramSetAccessibleAsync(model.C4DiagramSetId);
    if (accessible)
    {
      await next();
      return;
    }

    ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(403, "Forbidden, You are not authorized to use this C4 diagram.", null);
    context.Result = new ObjectResult(apiCollection) { StatusCode = 403 };
  }

  private static bool IsIncludeRestrictedRequested(ActionExecutingContext context)
  {
    // Only a value that bool.TryParse reads as true counts, such as true or TRUE. A missing, false
    // or unparsable value gives false, and so do repeated values, which are joined by a comma.
    return context.HttpContext.Request.Query.TryGetValue("includeRestricted", out var value)
      && bool.TryParse(value.ToString(), out bool requested)
      && requested;
  }
}
