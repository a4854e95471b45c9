using System;
using System.Threading.Tasks;
using System.Net.Http;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;

using Newtonsoft.Json;

using LazyCache;

using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Core.Secrets;
using Gallerel.Libraries.SecretManagement;

using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Services;
using Microsoft.Extensions.Configuration;

namespace Gallerel.WebClientCore.Controllers
{
    /// <summary>
    /// Controlls the Admin view.
    /// </summary>
    public partial class AdminController : Microsoft.AspNetCore.Mvc.Controller
    {
        #region Article

        /// <summary>
        /// Loads the specified article.
        /// </summary>
        /// <param name="id">Article identity</param>
        /// <param name="resourceId">Resource identity</param>
        /// <param name="categoryId">Category identity</param>
        /// <param name="applicationId">Application identity</param>
        /// <returns>A view.</returns>
        public async Task<ActionResult> Article(int? id, int? resourceId, int? categoryId, int? applicationId)
        {
            // The workspace and the reserved tag names are put on the ViewBag before EditArticle
            // runs, because the same ViewBag is passed into it and then on to the Article view.
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Create);
            await SetReservedArticleTagNamesOnViewBagAsync(); // Ensure that the ViewBag contains the reserved tags

            // All four identities are optional and passed through unchanged, with Create as the
            // document type; the shown code does not check which of them are set.
            RepositoryItemViewModel articleDocument = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.Create, ViewBag);

            // A full view path is given because the view is fixed rather than taken from the
            // action name.
            return View("~/Views/Admin/Article.cshtml", articleDocument);
        }

        #endregion

    }
}
