/*
 * Serves repository pages for integrations and landscape template partials, and provides helpers
 * that fetch items from the web API and turn failed fetches into error views. An integration
 * action fetches the item through GetDataService inside GetOrError, where a null result becomes a
 * "not found" view. It then builds a FullIntegrationViewModel from the fetched integration.
 * ValidateC4DiagramSetAccessAsync probes a diagram set through the API and maps the error state it
 * gets back to a 403, 404, request-error or 500 view, or returns null when access succeeds. User
 * permissions come from the request-scoped settings captured in the constructor.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Authorization;

using Gallerel.Libraries.Model.Config.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Repository;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.LogAnalyzer;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Services;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Models.LogAnalyzer;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.Libraries.Models.Generic.MultiPuposeJson;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;

namespace Gallerel.WebClientCore.Controllers
{
    [ViewBagActionFilter(Order = -2147483648)]
    public partial class RepositoryController : Controller
    {
        private readonly ILogger<RepositoryController> _logger;
        private readonly GetDataService _getDataService;
        private readonly RepositoryService _repositoryService;

        private const string ReferenceKindSnippet = "snippet";
        private const string ReferenceKindArticle = "article";
        private const string ReferenceKindImage = "image";
        private const string ReferenceKindFile = "file";
        private const string ReferenceKindIcon = "icon";
        private const string ReferenceStatusResolved = "resolved";
        private const string ReferenceStatusMissing = "missing";
        private const string ReferenceStatusDeleted = "deleted";
        private const string ReferenceStatusTypeMismatch = "typemismatch";

        private readonly Settings _settings;
        /// <summary>
        /// Shared by every API read in this class. Dates are parsed as DateTimeOffset, written in
        /// ISO format and normalized to UTC. Reference loops are skipped instead of making
        /// serialization fail.
        /// </summary>
        private readonly Newtonsoft.Json.JsonSerializerSettings _jSettings = new Newtonsoft.Json.JsonSerializerSettings()
        {
            DateParseHandling = Newtonsoft.Json.DateParseHandling.DateTimeOffset,
            DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc,
            ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
        };

        public RepositoryController(
            ILogger<RepositoryController> logger,
            GetDataService getDataService,
            RepositoryService repositoryService,
            Gallerel.Libraries.Authorization.Policies.ScopedSettings scopedSettings)
        {
            _logger = logger;
            _getDataService = getDataService;
            _repositoryService = repositoryService;
            // The settings come from a scoped service, so they hold the permissions for the
            // current request. CanAccessDynamicLogView reads them later.
            _settings = scopedSettings.Settings;
        }

        // GET: RepositoryController
        [Authorize(Policy = "Repository")]
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// The URL is built by appending "s" to the type name or the given name, so T = Integration
        /// and id = 5 request "api/Integrations/5". A null collection yields default(T), which is
        /// null for reference types, and GetOrError reports that null as not found.
        /// </summary>
        private async Task<T> DefaultGetter<T>(int id, string name = null)
        {
            name = name ?? typeof(T).Name;
            var apiCollection = await this._getDataService.GetDataInApiCollection($"api/{name}s/{id}", _jSettings);
            return apiCollection != null ? apiCollection.ToObject<T>() : default;
        }

        /// <summary>
        /// Awaits the getter once. errorView is non-null only when the result is null, so callers
        /// test the result and return errorView as their response in that case.
        /// </summary>
        private async Task<(T result, ViewResult errorView)> GetOrError<T>(Func<Task<T>> getter, string name = null)
        {
            var response = await getter();
            ViewResult errorView = null;
            if (response is null)
            {
                var ex = new Exception("The requested item was not found.");
                var error = ErrorHelper.CreateError404ViewModel(ex, true, "Not found", new List<string>(), ex.Message);
                errorView = View("Error/404", error);
            }
            return (response, errorView);
        }

        private ActionResult CreateC4ForbiddenResult(string message)
        {
            var error = new ErrorViewModel
            {
                ErrorFromWebApi = false,
                ErrorFromUser = true,
                ErrorFromWebClient = false,
                Message = message,
                Title = "Forbidden",
                StatusCode = (int)HttpStatusCode.Forbidden,
                ApiUrls = new List<string>()
            };

            // A returned view keeps status 200 unless this is set, so the status code goes on the
            // response before the view is built.
            Response.StatusCode = (int)HttpStatusCode.Forbidden;
            return View("Error/403", error);
        }

        private static string GetC4ForbiddenMessage(HttpContext httpContext)
        {
            // The request method and URI are HTML-encoded before being placed into this markup, so
            // any request text inside them shows as plain text and not as HTML.
            return $"<i class=\"fas fa-fw fa-do-not-enter text-danger\"></i> You have no access to this page. The requested Architecture Diagram Set is not available for your current role assignments; please get in touch with an Administrator for further assistance. <div class=\"mt-4 alert alert-secondary\"><samp>{WebUtility.HtmlEncode(httpContext.Request.Method)} {WebUtility.HtmlEncode(httpContext.GetRequestUriString())}</samp><div class=\"text-alert-version\">{HtmlExtensions.AssemblyVersion()}</div></div>";
        }

        private bool CanAccessDynamicLogView()
        {
            // The user needs both the System and the LogViews permission, so either permission
            // alone returns false.
            return Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.System) &&
                   Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.LogViews);
        }

        /// <summary>
        /// A null result means the API returned the set without an error state and the caller may
        /// go on. Any other result is the error view the caller should return. The checks run in
        /// order: 403, then 404, then an HttpRequestException, and anything left over becomes a 500
        /// view.
        /// </summary>
        private async Task<ActionResult> ValidateC4DiagramSetAccessAsync(int setId, string notFoundTitle)
        {
            var result = await _getDataService.GetDataWithRedirectOnError($"api/C4DiagramSets/{setId}");
            var errorState = result.Item1;

            if (errorState is null)
                return null;

            // The error state is typed as object here, so its fields are read by name through
            // reflection. A missing property or a value of another type comes back as null.
            var statusCode = (HttpStatusCode?)GetErrorStateValue<int?>(errorState, "statusCode");
            var exception = GetErrorStateValue<Exception>(errorState, "exception");

            if (statusCode == HttpStatusCode.Forbidden)
            {
                _logger.LogWarning("Access denied for C4 Diagram Set {SetId}", setId);
                return CreateC4ForbiddenResult(GetC4ForbiddenMessage(this.HttpContext));
            }

            if (statusCode == HttpStatusCode.NotFound)
            {
                // When the error state carries no exception, a new one is created so the log entry
                // and the 404 view still have a message.
                var notFoundException = exception ?? new Exception($"The provided C4 diagram set id '{setId}' does not match with any of the existing sets.");
                _logger.LogError(notFoundException, "C4 Diagram Set {SetId} not found", setId);

                var error404 = notFoundException.CreatePartialViewError404FromException(true,
                    notFoundTitle, new List<string>(), "");

                ViewBag.UseLayout = true;
                return PartialView("Error/404", error404);
            }

            if (exception is HttpRequestException httpEx)
            {
                _logger.LogError(httpEx, "Could not validate access to C4 Diagram Set {SetId}", setId);
                // The extension picks both the view name and its model from the exception, so this
                // branch can render a view other than the fixed 404 and 500 views.
                var (viewName, error) = httpEx.CreatePartialViewErrorFromWebException(true,
                    new List<string> { $"api/C4DiagramSets/{setId}" });

                return PartialView(viewName, error);
            }

            var generalException = exception ?? new Exception($"Could not validate access to C4 diagram set '{setId}'.");
            _logger.LogError(generalException, "Could not validate access to C4 Diagram Set {SetId}", setId);
            var generalError = generalException.CreatePartialViewError500FromException(true,
                "Error in Architecture Diagram Set", new List<string> { $"api/C4DiagramSets/{setId}" }, "");

            return PartialView("Error/500", generalError);
        }

        /// <summary>
        /// Looks up a public property by name on the runtime type. Both a missing property and a
        /// value that does not match T return default. For example, a boxed 403 read as int?
        /// returns 403, while a string value read as int? returns null.
        /// </summary>
        private static T GetErrorStateValue<T>(object errorState, string propertyName)
        {
            var property = errorState.GetType().GetProperty(propertyName);
            var value = property?.GetValue(errorState);

            return value is T typedValue ? typedValue : default;
        }

        [GallerelActivePart(IntegrationManagerLight.Integration)]
        [Authorize(Policy = "Repository_A:Repository_Integrations")]
        public ActionResult Integrations()
        {
            // The view is given by full path under Views/Admin, so it does not resolve through
            // this controller's own view folder.
            return View("~/Views/Admin/Integrations.cshtml");
        }

        // GET: RepositoryController/Integration/5
        [GallerelActivePart(IntegrationManagerLight.Integration)]
        [Authorize(Policy = "Repository_AC:Repository_Integrations")]
        public async Task<ViewResult> Integration(int id)
        {
            // The query asks the API to extract custom values, and ViewIntegration uses the same
            // request.
            var (response, errorView) = await GetOrError(async () =>
            {
                var apiCollection = await this._getDataService.GetDataInApiCollection($"api/integrations/{id}/?extractCustomValues=true", this._jSettings);
                // As in DefaultGetter, a null collection yields null, which GetOrError treats as
                // not found.
                return apiCollection?.ToObject<Integration>();
            });

            if (response is null)
            {
                return errorView;
            }

            var fullViewModel = await GetFullIntegrationViewModel(response, new List<string>());

            // The model is already built, so the lambda only hands it to GetReadOnlyView as its
            // getter.
            return await GetReadOnlyView<FullIntegrationViewModel>(id, async () =>
            {
                return fullViewModel;
            });
        }

        // GET: RepositoryController/ViewIntegration/5
        [GallerelActivePart(IntegrationManagerLight.Integration)]
        [Authorize(Policy = "Repository_AC:Repository_Integrations")]
        public async Task<ViewResult> ViewIntegration(int id)
        {
            var (response, errorView) = await GetOrError(async () =>
            {
                var apiCollection = await this._getDataService.GetDataInApiCollection($"api/integrations/{id}/?extractCustomValues=true", this._jSettings);
                return apiCollection?.ToObject<Integration>();
            });

            if (response is null)
            {
                return errorView;
            }
            
            ViewBag.MermaidAutoStart = false;

            // Unlike Integration, this action renders ViewIntegration directly, after
            // MermaidAutoStart has been set to false in the ViewBag.
            var fullViewModel = await GetFullIntegrationViewModel(response, new List<string>());

            return View("ViewIntegration", fullViewModel);
        }

        [GallerelActivePart(IntegrationManagerLight.Integration)]
        public ActionResult IntegrationLandscapeTemplate(string type)
        {
            // Maps the requested block type to a partial name, so "service" renders
            // "Repository/Integrations/LandscapeTemplates/serviceState". An unknown or null type
            // maps to an empty name, which leaves the path ending in the folder separator.
            var blockType = type switch
            {
                "system" => "systemGroup",
                "service" => "serviceState",
                "contract" => "contractState",
                "relation" => "relation",
                _ => "",
            };

            return PartialView("Repository/Integrations/LandscapeTemplates/" + blockType);
        }
    }
}
