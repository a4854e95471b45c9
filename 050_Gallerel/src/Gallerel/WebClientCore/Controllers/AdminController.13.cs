using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Services;
using System;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers;

/// <summary>
/// The Admin Controller exposing Actions to the MVC framework
/// </summary>
public partial class AdminController : Controller
{
    /// <inheritdoc/>
    public async Task<ActionResult> System(int? id)
    {
        // A null id is passed through unchanged to EditSystem, which receives the ViewBag it can
        // fill for the view.
        return View("~/Views/Admin/System.cshtml", await _repositoryService.EditSystem(id, ViewBag));
    }

#pragma warning disable S6967
    /// <inheritdoc/>
    public async Task<ActionResult> Article(int? id, int? resourceId, int? categoryId, int? applicationId)
    {
        // The workspace and reserved tag names go on the ViewBag before EditArticle runs, because
        // EditArticle receives the same ViewBag and the view reads them from it.
        RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Article);
        await SetReservedArticleTagNamesOnViewBagAsync();

        RepositoryItemViewModel model = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.Article, ViewBag);
        return View("~/Views/Admin/Article.cshtml", model);
    }
#pragma warning restore S6967

    // Older /Admin/Article moved from AdminController.cs (it rendered the view without its model).
        /// <summary>
        /// Single-item pages use the Repository_AC policies and list pages use the Repository_A
        /// policies, so the two can grant different access to the same area.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ActionResult> Article(int? id, int? resourceId = null, int? categoryId = null, int? applicationId = null, int? templateId = null, int? profileId = null)
        {
            // The reserved tag names must be awaited before View() so the editor template finds
            // them on the ViewBag; the id and other parameters are bound but not used in this
            // method.
            await SetReservedArticleTagNamesOnViewBagAsync();
            return View();
        }

}
