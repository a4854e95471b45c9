using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Configuration.Security;
using Gallerel.WebClientCore.Services;
using Gallerel.WebClientCore.Models;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers;

/// <summary>
/// Controller for Admin (Repository) part of application.
/// </summary>
public partial class AdminController : Controller
{
    /// <summary>
    /// Show the Article page.
    /// </summary>
    /// <param name="id">The Article id.</param>
    /// <param name="resourceId">The resource id for relationship.</param>
    /// <param name="categoryId">The category id for relationship.</param>
    /// <param name="applicationId">The application id for relationship.</param>
    [Authorize(Policy = PolicyNames.CanAccessRepository)]
    [HttpGet]
    public async Task<ActionResult> Article(int? id, int? resourceId, int? categoryId, int? applicationId)
    {
        // The workspace is configured for Markdown before the article is loaded, and the same
        // document type is passed to EditArticle below, so the two must stay in step.
        RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Markdown);

        await this.SetReservedArticleTagNamesOnViewBagAsync();
        
        // Any of the ids may be null; the relationship ids only link the article to a resource,
        // category or application. The ViewBag is passed so the service can add its own view data.
        RepositoryItemViewModel model = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.Markdown, this.ViewBag);

        return View("~/Views/Admin/Article.cshtml", model);
    }

    /// <summary>
    /// Show the CustomMetaData page for items in the Repository.
    /// </summary>
    /// <param name="id">The CustomMetaData id.</param>
    /// <returns>ActionResult based on view.</returns>
    [Authorize(Policy = PolicyNames.CanAccessRepository)]
    public async Task<ActionResult> CustomMetaData(int? id)
    {
        // A null id is passed through unchanged to the service, along with the ViewBag for its
        // view data.
        var model = await _repositoryService.EditCustomMetaData(id, ViewBag);

        return View("~/Views/Admin/CustomMetaData.cshtml", model);
    }
}
