/*
 * Checks access for requests that name one C4 diagram by id by testing the diagram's set id
 * against the caller's accessible set ids. Requests whose route has no id pass through unchecked.
 * The loaded diagram, even when it is null, is stored in HttpContext.Items under
 * ResolvedDiagramItemKey so later code in the same request can reuse it without another lookup.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebAPICore.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Filters;

public sealed class C4DiagramAccessRequiredFilter : IAsyncActionFilter
{
	public const string ResolvedDiagramItemKey = "C4:ResolvedDiagram";

	private readonly C4DiagramRepository _repository;
	private readonly IC4DiagramSetSecurityService _securityService;

	public C4DiagramAccessRequiredFilter(
		C4DiagramRepository repository,
		IC4DiagramSetSecurityService securityService)
	{
		_repository = repository;
		_securityService = securityService;
	}

	public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
	{
		if (!C4DiagramRoute.TryGetDiagramId(context.RouteData, out var id))
		{
			await next();
			return;
		}

		var diagram = await _repository.GetByIdAsync(id);

		// The diagram is stored before any access decision, so a denied request also leaves the
		// loaded diagram in Items.
		context.HttpContext.Items[ResolvedDiagramItemKey] = diagram;

		// A null diagram passes with no set check. The security service can also waive the check,
		// given whether the caller asked for restricted sets.
		if (diagram == null || _securityService.CanIncludeRestrictedC4DiagramSets(IsIncludeRestrictedRequested(context)))
		{
			await next();
			return;
		}

		var diagramSetIds = await _securityService.GetAccessibleC4DiagramSetIdsAsync();

		if (diagramSetIds.Contains(diagram.C4DiagramSetId))
		{
			await next();
			return;
		}

		var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Forbidden, You are not authorized to use this C4 diagram.");

		context.Result = new ObjectResult(apiCollection)
		{
			StatusCode = StatusCodes.Status403Forbidden
		};
	}

	private static bool IsIncludeRestrictedRequested(ActionExecutingContext context)
	{
		// Only a query value that parses as true counts. For example, "True" passes, while "1",
		// "yes" or a missing key all give false.
		return context.HttpContext.Request.Query.TryGetValue("includeRestricted", out var value)
			&& bool.TryParse(value.ToString(), out var includeRestricted)
			&& includeRestricted;
	}
}
