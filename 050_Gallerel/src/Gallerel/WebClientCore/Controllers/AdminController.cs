/*
 * Serves the administration pages of the web client: each action chooses a Razor view and, for
 * single-item edit pages, fills the ViewBag first and sometimes builds the model. Most actions
 * carry two gates, a GallerelActivePart attribute naming a product area and an Authorize policy,
 * and both must pass. List pages use the Repository_A policies and edit pages the Repository_AC
 * policies of the same area. Edit actions await SetReservedArticleTagNamesOnViewBagAsync before
 * rendering so their editor templates can read the reserved tag names. Several list actions share
 * one view and tell the cases apart through a ViewBag value.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Models;
using Gallerel.Libraries.Models.Generic;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Services;

using ILogger = Microsoft.Extensions.Logging.ILogger;
using IntegrationManagerLight = Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Controllers
{
    [ViewBagActionFilter(Order = int.MinValue)]
    public partial class AdminController : Controller
    {
        /// <summary>
        /// Only the logger, cache, factory and settings assigned here are held; the actions below
        /// read just the two services.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger<AdminController> _logger;
        private readonly IAppCache _cache;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly Settings _settings;
        private readonly GetDataService _getDataService;
        private readonly RepositoryService _repositoryService;

        public AdminController(
            Microsoft.Extensions.Logging.ILogger<AdminController> logger,
            IAppCache cache,
            IHttpClientFactory httpClientFactory,
            ScopedSettings scopedsettings,
            GetDataService getDataService,
            RepositoryService repositoryService)
        {
            _logger = logger;
            _cache = cache;
            _httpClientFactory = httpClientFactory;
            // Only the Settings object held by the scoped wrapper at construction is kept, not the
            // wrapper itself.
            _settings = scopedsettings.Settings;
            _getDataService = getDataService;
            // All six dependencies come from dependency injection; ASP.NET Core creates a
            // controller per request by default, so scoped services here belong to the current
            // request.
            _repositoryService = repositoryService;
        }

        /// <summary>
        /// Sets the reserved article tag names on the ViewBag for editor templates.
        /// </summary>
        private async Task SetReservedArticleTagNamesOnViewBagAsync()
            => ViewBag.ReservedArticleTagNamesSystemParameter = await _repositoryService.GetReservedArticleTagNamesAsync();

        #region "General pages"
        /// <summary>
        /// The general pages are guarded only by the Administrator policy and carry no
        /// GallerelActivePart check.
        /// </summary>
        [Authorize(Policy = "Administrator")]
        public ActionResult Index()
        {
            // With no view name, MVC resolves the view from the action name under the controller's
            // view folder.
            return View();
        }
        [Authorize(Policy = "Administrator")]
        public ActionResult Overview()
        {
            return View();
        }
        [Authorize(Policy = "Administrator")]
        public ActionResult Port()
        {
            return View();
        }
        #endregion

        #region "Artefacts"
        /// <summary>
        /// Both the GallerelActivePart check and the permission policy apply, so a user with the
        /// permission still cannot reach the page when the Configuration part is inactive.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Images()
        {
            // Images.cshtml reads AssetKind to decide what it lists; Files sets "file" and renders
            // the same view.
            ViewBag.AssetKind = "image";
            return View();
        }

        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Files()
        {
            ViewBag.AssetKind = "file";
            // Renders the Images view by name, so a change to Images.cshtml affects both the image
            // and the file pages.
            return View("Images");
        }

        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Articles()
        {
            // The static ConfigureArticleWorkspace writes the document type's settings into the
            // ViewBag; Snippets, Templates and DocumentProfiles call it with their own type and
            // render this same Articles view.
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Article);
            return View();
        }
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Snippets()
        {
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Snippet);
            // Rendering "Articles" by name keeps one list view for all four document types; the
            // ViewBag values set just above are what make the pages differ.
            return View("Articles");
        }
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Templates()
        {
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Template);
            return View("Articles");
        }
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult DocumentProfiles()
        {
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.DocumentProfile);
            return View("Articles");
        }

        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult DocumentationHealth()
        {
            // An app-relative path is needed because the view lives under the Repository folder
            // and the default lookup would search this controller's folder.
            return View("~/Views/Repository/DocumentationHealth.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ActionResult> Snippet(int? id, int? resourceId = null, int? categoryId = null, int? applicationId = null)
        {
            // The reserved names are awaited before the view is built, so the editor template
            // finds them on the ViewBag during rendering.
            await SetReservedArticleTagNamesOnViewBagAsync();
            return View();
        }
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ActionResult> Template(int? id, int? resourceId = null, int? categoryId = null, int? applicationId = null)
        {
            await SetReservedArticleTagNamesOnViewBagAsync();
            return View();
        }
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ActionResult> DocumentProfile(int? id, int? resourceId = null, int? categoryId = null, int? applicationId = null)
        {
            await SetReservedArticleTagNamesOnViewBagAsync();
            return View();
        }
        #endregion

        #region "Contracts and Agreements"
        /// <summary>
        /// Contract pages are gated by the Systems part, the same part as services and systems.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.Systems)]
        [Authorize(Policy = "Repository_AC:Repository_Contracts")]
        public async Task<ActionResult> Contract(int? id)
        {
            // Loads the reserved article tag names even though this is a contract editor, as every
            // single-item editor here does.
            await SetReservedArticleTagNamesOnViewBagAsync();
            return View();
        }
        [GallerelActivePart(IntegrationManagerLight.Systems)]
        [Authorize(Policy = "Repository_A:Repository_Contracts")]
        public ActionResult Contracts()
        {
            return View();
        }
        #endregion

        #region "Custom fields"
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_AC:Repository_CustomFields")]
        public async Task<ActionResult> CustomField(int? id)
        {
            await SetReservedArticleTagNamesOnViewBagAsync();
            // Reserved names are set before EditCustomField runs, and the same ViewBag is handed
            // to it, so it can add entries alongside them; id is passed through unchanged, null
            // included, and its result becomes the view model.
            return View(await _repositoryService.EditCustomField(id, ViewBag));
        }
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_A:Repository_CustomFields")]
        public ActionResult CustomFields()
        {
            return View();
        }
        #endregion

        #region "CustomMetadata"
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_AC:Repository_CustomMetaDatas")]
        public async Task<ActionResult> CustomMetaData(int? id)
        {
            // Unlike CustomField, no model is built here; the view gets only the ViewBag entries.
            await SetReservedArticleTagNamesOnViewBagAsync();
            return View();
        }
        [GallerelActivePart(IntegrationManagerLight.Configuration)]
        [Authorize(Policy = "Repository_A:Repository_CustomMetaDatas")]
        public ActionResult CustomMetaDatas()
        {
            return View();
        }
        #endregion CustomMetaData

        #region "Endpoints and subscriptions"
        /// <summary>
        /// Endpoint pages are gated by the EndPoints part, which message types share.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.EndPoints)]
        [Authorize(Policy = "Repository_AC:Repository_EndPoints")]
        public async Task<ActionResult> EndPoint(int? id)
        {
            await SetReservedArticleTagNamesOnViewBagAsync();
            // Same pattern as CustomField: reserved names first, then EditEndPoint builds the
            // model from id and may write to the ViewBag.
            return View(await _repositoryService.EditEndPoint(id, ViewBag));
        }
        [GallerelActivePart(IntegrationManagerLight.EndPoints)]
        [Authorize(Policy = "Repository_A:Repository_EndPoints")]
        public ActionResult EndPoints(string filter = null)
        {
            // A missing filter arrives as null here, while MessageTypes defaults to an empty
            // string, so the two views see different values when no filter is given.
            return View(new FilterViewModel() { Filter = filter });
        }
        #endregion

        #region "Integrations"
        [GallerelActivePart(IntegrationManagerLight.Integrations)]
        [Authorize(Policy = "Repository_AC:Repository_Integrations")]
        public async Task<ActionResult> Integration(int? id)
        {
            await SetReservedArticleTagNamesOnViewBagAsync();
            // EditIntegration receives id and the ViewBag after the reserved names are set and
            // returns the model for the view.
            return View(await _repositoryService.EditIntegration(id, ViewBag));
        }
        [GallerelActivePart(IntegrationManagerLight.Integrations)]
        [Authorize(Policy = "Repository_A:Repository_Integrations")]
        public ActionResult Integrations()
        {
            return View();
        }

        #endregion

        #region "MessageTypes"
        /// <summary>
        /// Message types sit under the EndPoints product part but use their own
        /// Repository_MessageTypes policies.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.EndPoints)]
        [Authorize(Policy = "Repository_AC:Repository_MessageTypes")]
        public async Task<ActionResult> MessageType(int? id)
        {
            await SetReservedArticleTagNamesOnViewBagAsync();
            return View();
        }
        [GallerelActivePart(IntegrationManagerLight.EndPoints)]
        [Authorize(Policy = "Repository_A:Repository_MessageTypes")]
        public ActionResult MessageTypes(string filter = "")
        {
            // With no filter in the request, Filter is the empty string, not null.
            return View(new FilterViewModel() { Filter = filter });
        }
        #endregion

        #region "Services"

        /// <summary>
        /// Administer a specific service.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.Systems)]
        [Authorize(Policy = "Repository_AC:Repository_Services")]
        public async Task<ActionResult> ServiceAsync(int? id, bool showRelations = false)
        {
            // Reserved tag names go on the ViewBag before the flag below, as in the other editors.
            await SetReservedArticleTagNamesOnViewBagAsync();
            // ShowRelations is false unless the request sets it, so the view shows relations only
            // when asked.
            ViewBag.ShowRelations = showRelations;

            return View();
        }

        [GallerelActivePart(IntegrationManagerLight.Systems)]
        [Authorize(Policy = "Repository_A:Repository_Services")]
        public ActionResult Services()
        {
            // Services is the list page and needs only Repository_A:Repository_Services, while the
            // editor above needs the AC policy.
            return View();
        }

        #endregion

        #region "Systems"
        [GallerelActivePart(IntegrationManagerLight.Systems)]
        [Authorize(Policy = "Repository_AC:Repository_Systems")]
        public async Task<ActionResult> System(int? id)
        {
            // Same editor pattern as MessageType: reserved tag names on the ViewBag and no model
            // passed.
            await SetReservedArticleTagNamesOnViewBagAsync();
            return View();
        }
        [GallerelActivePart(IntegrationManagerLight.Systems)]
        [Authorize(Policy = "Repository_A:Repository_Systems")]
        public ActionResult Systems()
        {
            // Systems and Services share the Systems product part, so turning that part off hides
            // both list pages.
            return View();
        }
        #endregion

        #region "AlarmPlugins"
        /// <summary>
        /// Install Alarm Plugins
        /// </summary>
        [Authorize(Policy = "Administrator")]
        public ActionResult AlarmPlugins()
        {
            // Guarded only by the Administrator policy with no GallerelActivePart check, like the
            // general pages, so it stays reachable whichever product parts are active.
            return View();
        }
        #endregion
    }
}
