/*
 * Serves admin pages for this controller. A C4 diagram lookup permanently redirects an old diagram
 * URL to the diagram's address under its diagram set, or shows a 404 page. The repository article
 * editor has the repository service fill ViewBag and build the view model. The remaining actions
 * require the Administrator policy and render views, passing at most an id through ViewBag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Services;

namespace Gallerel.WebClientCore.Controllers;

public partial class AdminController : Controller
{
	/// <summary>
	/// Shared by every request: dates in API responses are read as DateTimeOffset, written in ISO
	/// format and normalised to UTC, and reference loops are skipped instead of raising an error.
	/// </summary>
	private static readonly Newtonsoft.Json.JsonSerializerSettings _jsonSerializerSettings = new()
	{
		DateParseHandling = Newtonsoft.Json.DateParseHandling.DateTimeOffset,
		DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
		DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc,
		ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
	};

	/// <summary>
	/// Example: id 7 whose diagram belongs to set 3, with design true, redirects to
	/// /Admin/C4DiagramSets/3/Diagrams/7/design. If no diagram comes back, or its set id is zero or
	/// less, the result is a plain NotFound.
	/// </summary>
	private async Task<Microsoft.AspNetCore.Mvc.ActionResult> RedirectToAdminC4DiagramAsync(int id, bool design)
	{
		try
		{
			var apiResponse = await _getDataService.GetDataInApiCollection(
				$"api/C4Diagrams/{id}?includeRestricted=true",
				_jsonSerializerSettings);

			ApiCollection apiCollection = apiResponse;

			// An error reported inside the collection is turned into an exception so the catch
			// below renders the 404 page. If the API gives no message, a message naming the id is
			// used instead.
			if (apiCollection?.Collection?.Error != null)
			{
				throw new Exception(apiCollection.Collection.Error.Message ?? $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");
			}

			var diagram = apiCollection?.ToObject<Gallerel.Libraries.Model.Config.C4DiagramModel>();

			if (diagram is not null && diagram.C4DiagramSetId > 0)
			{
				var designSuffix = design
					? "/design"
					: string.Empty;

				return RedirectPermanent($"/Admin/C4DiagramSets/{diagram.C4DiagramSetId}/Diagrams/{id}{designSuffix}");
			}
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "C4 Diagram {DiagramId} not found", id);
			// Any failure in the fetch, the error check or the conversion ends here and renders
			// the 404 partial view inside the full layout.
			var model = ex.CreatePartialViewError404FromException(true, "Diagram Not Found", new List<string>(), "");
			ViewBag.UseLayout = true;
			return PartialView("Error/404", model);
		}

		return NotFound();
	}

	/// <summary>
	/// Opens the repository article editor.
	/// </summary>
	/// <returns>A <see cref="Microsoft.AspNetCore.Mvc.ActionResult"/> for: /Admin/Article</returns>
	[GallerelActivePart(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.Configuration)]
	[Authorize(Policy = "Repository_AC:Repository_Articles")]
	public async Task<Microsoft.AspNetCore.Mvc.ActionResult> Article(int? id, int? resourceId, int? categoryId, int? applicationId, int? templateId, int? profileId)
	{
		// Hose ViewBag with Data for use in views.
		RepositoryService.ConfigureArticleWorkspace(ViewBag, Libraries.Model.Config.ArticleDocumentType.Repository);

		// Runs after the workspace setup and before EditArticle, which receives the same ViewBag,
		// so the view sees all three sets of values.
		await SetReservedArticleTagNamesOnViewBagAsync();

		var repositoryViewModel = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, Libraries.Model.Config.ArticleDocumentType.Repository, ViewBag, templateId, profileId);

		return View("~/Views/Admin/Article.cshtml", repositoryViewModel);
	}

	[GallerelActivePart(GallerelFeatures.Mapify)]
	[Authorize(Policy = "Administrator")]
	public Microsoft.AspNetCore.Mvc.ActionResult ComponentTypes()
	{
		return View("~/Views/Admin/ComponentTypes.cshtml");
	}

	[Authorize(Policy = "Administrator")]
	public Microsoft.AspNetCore.Mvc.ActionResult ComponentTypeEditForm()
	{
		return PartialView("~/Views/Shared/Admin/Repository/ComponentTypeEditFormPartial.cshtml");
	}

	[Authorize(Policy = "Administrator")]
	public Microsoft.AspNetCore.Mvc.ActionResult Claims()
	{
		return View();
	}

	[Authorize(Policy = "Administrator")]
	public Microsoft.AspNetCore.Mvc.ActionResult Policies()
	{
		return View();
	}

	/// <summary>
	/// Show Policy Edit Form
	/// </summary>
	/// <param name="id">id</param>
	/// <returns>A <see cref="Microsoft.AspNetCore.Mvc.ActionResult"/></returns>
	[Authorize(Policy = "Administrator")]
	public Microsoft.AspNetCore.Mvc.ActionResult Policy(int? id)
	{
		// The id goes to the view unchanged, so a null id reaches the view as null.
		ViewBag.Id = id;

		return View();
	}

	[Authorize(Policy = "Administrator")]
	public Microsoft.AspNetCore.Mvc.ActionResult AlarmQueues()
	{
		return View();
	}

	/// <summary>
	/// Show AlarmQueue Edit Form
	/// </summary>
	/// <param name="id">id</param>
	/// <returns>A <see cref="Microsoft.AspNetCore.Mvc.ActionResult"/></returns>
	[Authorize(Policy = "Administrator")]
	public Microsoft.AspNetCore.Mvc.ActionResult AlarmQueue(int? id)
	{
		// Like Policy, this passes the nullable id to the view unchanged through ViewBag.
		ViewBag.Id = id;

		return View();
	}
}
