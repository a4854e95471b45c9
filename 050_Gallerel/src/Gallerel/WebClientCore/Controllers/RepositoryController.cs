/*
 * Serves the repository pages of the web client: it loads integrations and C4 diagram set data
 * through GetDataService, turns a missing item into a 404 view, and builds forbidden, not-found
 * and error responses for architecture diagram sets. The C4 helpers follow one pattern. Each
 * returns null when the request may go on, or an ActionResult that the caller must return instead.
 * Forbidden messages are assembled as HTML strings. Text from the API or the request passes
 * through AngularSafeHtml.Text or HtmlUtility.HtmlEncode, and every message ends with a line
 * showing the request method, URI and assembly version.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Gallerel.WebClientCore.Controllers
{
    [ViewBagActionFilter(Order = int.MinValue)]
    public partial class RepositoryController : Controller
    {
        private readonly ILogger<RepositoryController> _logger;
        private readonly GetDataService _getDataService;
        private readonly RepositoryService _repositoryService;
        private readonly Settings _settings;

        private const string ReferenceKindSnippet = "snippet";
        private const string ReferenceKindArticle = "article";
        private const string ReferenceKindImage = "image";
        private const string ReferenceKindFile = "file";
        private const string ReferenceKindIcon = "icon";
        private const string ReferenceStatusResolved = "resolved";
        private const string ReferenceStatusMissing = "missing";
        private const string ReferenceStatusDeleted = "deleted";
        private const string ReferenceStatusTypeMismatch = "typemismatch";

        /// <summary>
        /// Passed to every GetDataInApiCollection call here. Dates are parsed as DateTimeOffset,
        /// written in ISO format and converted to local time, and reference loops are skipped
        /// instead of raising an error.
        /// </summary>
        readonly JsonSerializerSettings _jSettings = new()
        {
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Local,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public RepositoryController(
            ILogger<RepositoryController> logger,
            GetDataService getDataService,
            RepositoryService repositoryService,
            ScopedSettings scopedSettings)
        {
            _logger = logger;
            _getDataService = getDataService;
            _repositoryService = repositoryService;

            // The settings are read once per controller instance; CanAccessDynamicLogView checks
            // UserPermissions from this copy.
            _settings = scopedSettings.Settings;
        }

        [Authorize(Policy = "Repository")]
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Builds the route from the type name plus a trailing "s", so
        /// DefaultGetter&lt;Integration&gt;(7) requests "api/Integrations/7". When the service
        /// returns null, the result is default, which is null for reference types.
        /// </summary>
        private async Task<T> DefaultGetter<T>(int id, string name = null)
        {
            name ??= typeof(T).Name;
            var res = await _getDataService.GetDataInApiCollection($"api/{name}s/{id}", _jSettings);

            return res != null ? res.ToObject<T>() : default;
        }

        /// <summary>
        /// Callers test the returned model and return errorResult when it is null. A non-null model
        /// always comes with a null errorResult. For a non-nullable value type T the null test is
        /// never true, so no 404 is produced.
        /// </summary>
        private async Task<(T model, ViewResult errorResult)> GetOrError<T>(Func<Task<T>> getter, string name = null)
        {
            T model = await getter();

            ViewResult errorResult = null;
            if (model == null)
            {
                var exception = new Exception("The requested item was not found.");
                var errorModel = ErrorHelper.CreateError404ViewModel(
                    exception: exception,
                    useLayout: true,
                    title: "Not found",
                    new List<string>(),
                    message: exception.Message);

                errorResult = View("Error/404", errorModel);
            }

            return (model, errorResult);
        }

        /// <summary>
        /// Sets Response.StatusCode as well as the model's StatusCode, so the response carries 403
        /// and not the default 200 of a rendered view. The error is flagged as coming from the
        /// user, not the API or web client.
        /// </summary>
        private ActionResult CreateC4ForbiddenResult(string message)
        {
            var errorModel = new ErrorViewModel
            {
                ErrorFromWebApi = false,
                ErrorFromUser = true,
                ErrorFromWebClient = false,
                MessageHtml = message,
                Title = "Forbidden",
                StatusCode = 403,
                ApiUrls = []
            };

            Response.StatusCode = 403;
            return View("Error/403", errorModel);
        }

        private static string GetC4ForbiddenMessage(HttpContext httpContext)
        {
            // Generic denial text, used when the API gives no list of missing rights.
            return $"<i class=\"fas fa-fw fa-do-not-enter text-danger\"></i> You have no access to this page. The requested Architecture Diagram Set is not available for your current role assignments; please get in touch with an Administrator for further assistance. {GetC4RequestLineHtml(httpContext)}";
        }

        private static string GetC4RequestLineHtml(HttpContext httpContext)
        {
            // Method and URI are HTML-encoded, and ng-non-bindable stops AngularJS from evaluating
            // expressions that a URI could contain.
            return $"<div class=\"mt-4 alert alert-secondary\"><samp ng-non-bindable>{HttpUtility.HtmlEncode(httpContext.Request.Method)} {HttpUtility.HtmlEncode(httpContext.GetRequestUriString())}</samp><div class=\"text-alert-version\">{HtmlExtensions.AssemblyVersion()}</div></div>";
        }

        /// <summary>
        /// A null or whitespace message falls back to the default sentence. The bullet list appears
        /// only when missing is a non-empty JArray. Each item shows its Title and Message joined by
        /// ": ", so an item {Title:"Read", Message:"needed"} renders as "Read: needed".
        /// </summary>
        private static string GetC4RepositoryRightsMessage(HttpContext httpContext, string message, JToken missing)
        {
            var sb = new StringBuilder();
            sb.Append("<i class=\"fas fa-fw fa-do-not-enter text-danger\"></i> ")
                .Append(AngularSafeHtml.Text(string.IsNullOrWhiteSpace(message) ? "C4 needs more Repository rights." : message));

            if (missing is JArray missingArray && missingArray.Count > 0)
            {
                sb.Append("<ul class=\"mt-3\" data-testid=\"c4-missing-repository-rights\">");
                foreach (var item in missingArray)
                {
                    sb.Append("<li>")
                        .Append(AngularSafeHtml.Text((string)item["Title"] + ": " + (string)item["Message"]))
                        .Append("</li>");
                }

                sb.Append("</ul>");
            }

            sb.Append(GetC4RequestLineHtml(httpContext));
            return sb.ToString();
        }

        /// <summary>
        /// Looks up the entry named after the enum member (use.ToString()) in the rights object.
        /// Only an entry whose Allowed is explicitly false yields a 403 page. An API error, a
        /// missing entry, a missing or true Allowed, or any exception all return null, and the
        /// caller carries on.
        /// </summary>
        private async Task<ActionResult> ValidateC4RepositoryAccessAsync(C4RepositoryUse use)
        {
            try
            {
                var rightsCollection = await _getDataService.GetDataInApiCollection("api/C4Diagrams/repository-access", _jSettings);
                if (rightsCollection?.Collection?.Error != null)
                {
                    _logger.LogWarning("Could not read the C4 Repository rights: {Message}", rightsCollection.Collection.Error.Message);
                    return null;
                }

                var rights = rightsCollection?.ToObject<JObject>();
                var evaluation = rights?[use.ToString()];
                // The nullable cast makes both a missing Allowed (null) and true pass this check.
                if (evaluation == null || (bool?)evaluation["Allowed"] != false)
                {
                    return null;
                }

                return CreateC4ForbiddenResult(GetC4RepositoryRightsMessage(
                    HttpContext,
                    (string)evaluation["Message"],
                    evaluation["Missing"]));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not read the C4 Repository rights");
                return null;
            }
        }

        /// <summary>
        /// Acts only when the error code string equals "403", compared with invariant formatting.
        /// Any other code, or no error at all, returns null. A non-empty array in the first item's
        /// Data becomes the list of missing rights. No items, null Data (turned into an empty
        /// object) or an empty array all give the generic denial message.
        /// </summary>
        private ActionResult C4ForbiddenFromApi(ApiCollection apiCollection)
        {
            var error = apiCollection?.Collection?.Error;
            if (error?.Code != ((int)HttpStatusCode.Forbidden).ToString(CultureInfo.InvariantCulture))
            {
                return null;
            }

            var dataToken = apiCollection.Collection.Items is { Count: > 0 } ? JToken.FromObject(apiCollection.Collection.Items[0].Data ?? new object()) : null;
            if (dataToken is not JArray missingItems || missingItems.Count == 0)
            {
                return CreateC4ForbiddenResult(GetC4ForbiddenMessage(HttpContext));
            }

            return CreateC4ForbiddenResult(GetC4RepositoryRightsMessage(HttpContext, error.Message, dataToken));
        }

        /// <summary>
        /// Both the Entities and the Event_Viewer permissions are required; failing either denies
        /// access.
        /// </summary>
        private bool CanAccessDynamicLogView()
        {
            return Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Entities, null)
                   && Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Event_Viewer, null);
        }

        /// <summary>
        /// Gives true only when the response has no error and its body converts to true. A failed
        /// call is logged and treated as false, so modification is denied.
        /// </summary>
        private async Task<bool> CanModifyC4DiagramSetAsync(int setId)
        {
            try
            {
                var response = await _getDataService.GetDataInApiCollection($"api/C4DiagramSets/{setId}/CanModify", _jSettings);
                return response?.Collection?.Error is null
                       && (response?.ToObject<bool>() ?? false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not read whether the user may change C4 Diagram Set {SetId}", setId);
                return false;
            }
        }

        /// <summary>
        /// GetDataWithRedirectOnError returns a null error state when the set can be read, and this
        /// method then returns null. Otherwise the branches are checked in a fixed order: 403, then
        /// 404, then an HttpRequestException, and finally a generic 500 for anything else.
        /// </summary>
        private async Task<ActionResult> ValidateC4DiagramSetAccessAsync(int setId, string notFoundTitle)
        {
            var (errorState, apiCollection) = await _getDataService.GetDataWithRedirectOnError($"api/C4DiagramSets/{setId}");
            if (errorState == null)
            {
                return null;
            }

            // The raw int status code is cast to HttpStatusCode. A missing or non-int value leaves
            // statusCode null, which skips both status branches.
            var statusCode = GetErrorStateValue<int?>(errorState, "statusCode") is int rawStatusCode
                ? (HttpStatusCode?)rawStatusCode
                : null;
            var exception = GetErrorStateValue<Exception>(errorState, "exception");

            if (statusCode == HttpStatusCode.Forbidden)
            {
                _logger.LogWarning("Access denied for C4 Diagram Set {SetId}", setId);
                return CreateC4ForbiddenResult(GetC4ForbiddenMessage(HttpContext));
            }

            if (statusCode == HttpStatusCode.NotFound)
            {
                // The error state may carry no exception, so a descriptive one is created to log
                // and to feed into the 404 model.
                var notFoundException = exception ?? new Exception($"The provided C4 diagram set id '{setId}' does not match with any of the existing sets.");
                _logger.LogError(notFoundException, "C4 Diagram Set {SetId} not found", setId);

                var notFoundModel = notFoundException.CreatePartialViewError404FromException(
                    true,
                    notFoundTitle,
                    [], "");

                // Only the not-found branch sets UseLayout before returning its partial view.
                ViewBag.UseLayout = true;
                return PartialView("Error/404", notFoundModel);
            }

            if (exception is HttpRequestException httpRequestException)
            {
                _logger.LogError(httpRequestException, "Could not validate access to C4 Diagram Set {SetId}", setId);
                var (viewName, errorModel) = httpRequestException.CreatePartialViewErrorFromWebException(
                    true,
                    [$"api/C4DiagramSets/{setId}"]);
                return PartialView(viewName, errorModel);
            }

            // Reached for any state that is not a 403 or 404 and has no HttpRequestException,
            // including a state with no exception at all.
            var error = exception ?? new Exception($"Could not validate access to C4 diagram set '{setId}'.");
            _logger.LogError(error, "Could not validate access to C4 Diagram Set {SetId}", setId);

            var errorViewModel = error.CreatePartialViewError500FromException(
                true,
                "Error in Architecture Diagram Set",
                [$"api/C4DiagramSets/{setId}"], "");
            return PartialView("Error/500", errorViewModel);
        }

        /// <summary>
        /// The error state is typed as object, so its values are read by public property name
        /// through reflection. A missing property, a null value or a value of another type returns
        /// default. For example, a boxed int under "statusCode" matches int? and is returned.
        /// </summary>
        private static T GetErrorStateValue<T>(object errorState, string propertyName)
        {
            var property = errorState.GetType().GetProperty(propertyName);
            return property?.GetValue(errorState) is T value ? value : default;
        }

        [GallerelActivePart(IntegrationManagerLight.Integration)]
        [Authorize(Policy = "Repository_A:Repository_Integrations")]
        public ActionResult Integrations()
        {
            // Uses a view from the Admin folder, not this controller's own views folder.
            return View("~/Views/Admin/Integrations.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Integration)]
        [Authorize(Policy = "Repository_AC:Repository_Integrations")]
        public async Task<ViewResult> Integration(int id)
        {
            // GetOrError turns a null conversion result into the 404 view that is returned below.
            var (integration, errorResult) = await GetOrError(async () =>
            {
                var collection = await _getDataService.GetDataInApiCollection($"api/integrations/{id}/?extractCustomValues=true", _jSettings);
                return collection?.ToObject<Integration>();
            });

            if (integration is null)
            {
                return errorResult;
            }

            var res = await GetFullIntegrationViewModel(integration, []);
            // Set on the built model before it is handed to GetReadOnlyView.
            res.NamesPageBreadcrumb = true;

            return await GetReadOnlyView(id, async () => res);
        }

        [GallerelActivePart(IntegrationManagerLight.Integration)]
        [Authorize(Policy = "Repository_AC:Repository_Integrations")]
        public async Task<ViewResult> ViewIntegration(int id)
        {
            var (integration, errorResult) = await GetOrError(async () =>
            {
                var collection = await _getDataService.GetDataInApiCollection($"api/integrations/{id}/?extractCustomValues=true", _jSettings);
                return collection?.ToObject<Integration>();
            });

            if (integration is null)
            {
                return errorResult;
            }

            // Only this action turns off Mermaid auto-start; the Integration action leaves
            // MermaidAutoStart untouched.
            ViewBag.MermaidAutoStart = false;
            var res = await GetFullIntegrationViewModel(integration, []);
            return View("ViewIntegration", res);
        }

        [GallerelActivePart(IntegrationManagerLight.Integration)]
        // The landscape page's policy, which reads the user's settings that the ViewBag filter needs.
        [Authorize(Policy = "Repository_AC:Repository_Integrations,Repository_Services,Repository_Systems")]
        public ActionResult IntegrationLandscapeTemplate(string type)
        {
            // Maps the request type to a template file name, for example "service" gives
            // "serviceState" and "system" gives "systemGroup". Any other value, including null,
            // gives an empty name, so the path ends at the folder.
            var templateName = type switch
            {
                "system" => "systemGroup",
                "service" => "serviceState",
                "contract" => "contractState",
                "relation" => "relation",
                _ => ""
            };

            return PartialView("Repository/Integrations/LandscapeTemplates/" + templateName);
        }
    }
}
