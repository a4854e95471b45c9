/*
 * Serves the log-view search pages and the BPM search page by fetching configuration from the web
 * API and rendering it. LogView and FlowSearchForm both build their view model through
 * BuildSearchFormViewModelAsync. That method loads the log view, its fields and the log database
 * list, checks permission and deletion, then adds operators and the ViewBag search-field init
 * data. It returns either a finished model or an early error result that the caller must return as
 * is. IsAdministrator is computed once in the constructor, and GetWebApiBaseUrl reads the live
 * options snapshot with a fallback to this site's own base URI.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using LazyCache;
using Newtonsoft.Json;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Error;

namespace Gallerel.WebClientCore.Controllers
{
    [Authorize(Policy = "LogViews")]
    [ViewBagActionFilter(Order = int.MinValue)]
    public partial class LogController : Controller
    {
        private readonly ILogger<LogController> _logger;
        private readonly IAppCache _cache;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly GetDataService _getDataService;
        private readonly DownloadHandler _downloadHandler;
        private readonly CommonApiHelper _commonApiHelper;
        private readonly IOptionsSnapshot<ServicesSettingsModel> _servicesSettingsModelSnapshot;
        /// <summary>
        /// True when any of the current user's roles has RoleId 0; a user with no roles gets false.
        /// It is fixed for the life of this controller instance.
        /// </summary>
        private readonly bool IsAdministrator;

        public LogController(
            ILogger<LogController> logger,
            IAppCache cache,
            IHttpClientFactory httpClientFactory,
            GetDataService getDataService,
            DownloadHandler downloadHandler,
            ScopedSettings scopedSettings,
            CommonApiHelper commonApiHelper,
            IOptionsSnapshot<ServicesSettingsModel> servicesSettingsModelSnapshot)
        {
            _logger = logger;
            _cache = cache;
            _httpClientFactory = httpClientFactory;
            _getDataService = getDataService;
            _downloadHandler = downloadHandler;
            _commonApiHelper = commonApiHelper;
            _servicesSettingsModelSnapshot = servicesSettingsModelSnapshot;

            IsAdministrator = scopedSettings.Settings.CurrentUser.Roles.Any(r => r.RoleId == 0);
        }

        /// <summary>
        /// Returns the configured API endpoint with exactly one trailing slash, so "…/api//" and
        /// "…/api" both become "…/api/". System.Uri replaces the last path segment of a base
        /// without a trailing slash when relative URIs are resolved against it.
        /// </summary>
        private Uri GetWebApiBaseUrl()
        {
            // Use snapshot to get the latest IConfiguration value without stale caching
            var configuredUri = _servicesSettingsModelSnapshot?.Value?.WebApiCoreEndpoint;

            // A null, empty or whitespace-only setting skips straight to the request-based
            // fallback.
            if (!string.IsNullOrWhiteSpace(configuredUri))
            {
                // A malformed endpoint makes the Uri constructor throw; the bare catch turns that
                // into the fallback instead of failing the request.
                try
                {
                    var trimmed = configuredUri.TrimEnd('/') + "/";
                    return new Uri(trimmed);
                }
                catch
                {
                    // Fall through to default
                }
            }

            // Default to WebClient's own URL
            return this.HttpContext.GetBaseRequestUri();
        }

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// The optional flags go into the view model unchanged, so null means the caller did not
        /// specify them. The page renders with its layout because noLayout is false.
        /// </summary>
        public async Task<ActionResult> LogView(int id, bool? displayGroupSummary = null, bool? groupSortByDescending = null, bool? groupHeaderLastEvent = null)
        {
            ViewBag.LogViewId = id;
            // Both ViewBag values are set before the try block, so error views rendered from the
            // catch can also see them.
            ViewBag.MermaidAutoStart = false;

            try
            {
                var (model, earlyResult) = await BuildSearchFormViewModelAsync(id, displayGroupSummary, groupSortByDescending, groupHeaderLastEvent, false);

                // When earlyResult is non-null the model is null, so the error result must win.
                return earlyResult ?? View(model);
            }
            catch (Exception exception)
            {
                // Reached by exceptions the builder does not catch itself, such as failures while
                // fetching the operators.
                return SearchFormErrorResult(exception, id);
            }
        }

        [GallerelActivePart(GallerelFeatures.BPM)]
        [Authorize(Policy = "Repository_A:Repository_BPMs")]
        public async Task<ActionResult> BPMSearch(int id)
        {
            try
            {
                var collection = await _getDataService.GetDataInApiCollection($"api/BPMs/{id}", _jsonSerializerSettings);

                // A null collection is treated the same as a missing BPM and leads to the 404 view
                // below.
                var bpm = collection?.ToObject<BPM>();

                if (bpm == null)
                {
                    var error = new Exception($"The BPM with id {id} was not found.");
                    return View("Error/404", ErrorHelper.CreateError404ViewModel(error, true, "Not found", [GetWebApiUri($"api/BPMs/{id}")], error.Message));
                }

                if (bpm.IsDeleted)
                {
                    // A BPM that exists but is deleted gets a 403 page with ErrorFromUser set, not
                    // a 404.
                    return View("Error/Index", new ErrorViewModel { ErrorFromWebApi = false, Exception = null, NoLayout = false, StatusCode = (int)HttpStatusCode.Forbidden, Title = "Forbidden", Message = "This BPM has been deleted", ErrorFromUser = true });
                }

                ViewBag.MermaidAutoStart = false;

                return View(bpm);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error in BPM log search");

                var (viewName, errorModel) = ex.CreatePartialViewErrorFromWebException(false, [GetWebApiUri($"api/BPMs/{id}")]);

                return PartialView(viewName, errorModel);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error in BPM log search");

                // Any other failure becomes a 500 partial that lists the BPM request URI.
                var model = exception.CreatePartialViewError500FromException(false, "Error in BPM Log Search", [GetWebApiUri($"api/BPMs/{id}")], "");

                return PartialView("Error/500", model);
            }
        }

        [GallerelActivePart(GallerelFeatures.BPM)]
        [Authorize(Policy = "Repository_A:Repository_BPMs")]
        public async Task<ActionResult> FlowSearchForm(int id, int bpmId)
        {
            // Set before the try block so every result, errors included, sees the log view id.
            ViewBag.LogViewId = id;

            try
            {
                // Permission check: verify caller has BPM context matching this LogView
                var bpmLogViewsCollection = await _getDataService.GetDataInApiCollection($"api/BPMs/{bpmId}/LogViews", _jsonSerializerSettings);

                // The BPM's own log-view list acts as the access gate: id must appear in it. A
                // null list or a missing entry returns the unauthorized result without layout.
                var permittedLogViews = bpmLogViewsCollection?.ToObject<System.Collections.Generic.List<Gallerel.Libraries.Model.Config.LogView>>();

                if (permittedLogViews == null || !permittedLogViews.Any(lv => lv.LogViewId == id))
                {
                    return UnauthorizedToAccessThisLogView(id, noLayout: true);
                }

                // Group summary is forced off and the two group options are left unspecified for
                // the BPM form.
                var (model, earlyResult) = await BuildSearchFormViewModelAsync(id, false, null, null, noLayout: true);

                // A pattern match that returns the error result from the builder unchanged when it
                // is non-null.
                if (earlyResult is ActionResult result)
                {
                    return result;
                }

                // The flag is set after the shared builder runs, so the builder itself never
                // branches on BPM searches.
                model.IsBPMSearch = true;

                return PartialView("Log/BPMSearchForm", model);
            }
            catch (Exception exception)
            {
                return SearchFormErrorResult(exception, id);
            }
        }

        /// <summary>
        /// Loads LogView config, fields, and log database list and assembles a fully-populated SearchFormViewModel.
        /// Returns a non-null earlyResult when the caller should return it immediately
        /// (e.g. 404 on load errors, 403 Unauthorized or 403 Forbidden-deleted).
        /// </summary>
        private async Task<(SearchFormViewModel model, ActionResult earlyResult)> BuildSearchFormViewModelAsync(
            int id,
            bool? displayGroupSummary,
            bool? groupSortByDescending,
            bool? groupHeaderLastEvent,
            bool noLayout)
        {
            // Declared outside the try block so the results can be used after it; the catch always
            // returns, so they are assigned whenever control reaches the checks.
            LogView logView;
            Task<ApiCollection> fieldsTask;
            System.Collections.Generic.List<LogDatabase> logDatabases;

            try
            {
                // 1. Fire both HTTP requests simultaneously -- neither depends on the other.
                var logViewTask = GetLogViewIncludingTimeIntervals(id);
                fieldsTask = _getDataService.GetDataInApiCollection($"api/LogViews/{id}/Fields", _jsonSerializerSettings);

                // Awaited while the log-view and fields requests are already running.
                logDatabases = await LogDatabasesAsync();

                // 2. Wait for both to finish before touching any result.
                await Task.WhenAll(logViewTask, fieldsTask);
                // Result does not block here because WhenAll has finished; a faulted task would
                // already have thrown at WhenAll into the catch below.
                logView = logViewTask.Result;
            }
            catch (Exception exception)
            {
                // The error model reports the generic log-view listing URI, not the request that
                // actually failed.
                var requestUri = GetWebApiUri("api/logViews?includeDeleted=false&numberOfItems=50&page=1&byRole=true");
                _logger.LogError(exception, "Error in Search");
                var errorModel = exception.CreatePartialViewError404FromException(true, "Error in Search Form", [requestUri], "");

                // Lets the error partial decide whether to render inside the layout.
                ViewBag.UseLayout = !noLayout;

                return (null, PartialView("Error/404", errorModel));
            }

            // Is user authorized to use this view?
            if (!logView.IsPermitted(PermissionObjectTypes.LogView))
            {
                return (null, UnauthorizedToAccessThisLogView(id, noLayout));
            }

            ErrorViewModel model;
            if (logView.IsDeleted)
            {
                model = new ErrorViewModel { ErrorFromWebApi = false, Exception = null, NoLayout = noLayout, StatusCode = (int)HttpStatusCode.Forbidden, Title = "Forbidden", Message = "This Log View has been deleted", ErrorFromUser = true };
                return (null, View("Error/Index", model));
            }

            // These awaits run one after the other and sit outside the try block, so their
            // exceptions reach the caller's catch instead of the 404 path.
            var logicalOperators = await _commonApiHelper.GetLogicalOperators();
            var mathematicalOperators = await _commonApiHelper.GetMathematicalOperators();

            // Already completed by WhenAll above.
            var collection = fieldsTask.Result;
            var displayProperties = collection.ToObject<System.Collections.Generic.List<DisplayField>>();

            // Both init sets use the same display fields; the last argument is the only difference
            // between the two calls.
            ViewBag.SearchFieldsInit = CreateSearchFieldsInit(logView, logView.SearchFields, displayProperties, "searchParameters");
            ViewBag.PostGroupFilterGroupInit = CreateSearchFieldsInit(logView, logView.PostGroupFilterGroups, displayProperties, "postGroupSearchParameters");

            // Apply Artifact renaming
            ApplyArtifactRenamingTo(logView.GroupByFields, logView);

            // GroupBySearchFields always starts empty, and the null second element tells callers
            // that the model is ready to render.
            return (new SearchFormViewModel
            {
                GroupBySearchFields = [],
                LogView = logView,
                SearchFields = logView.SearchFields,
                Restrictions = logView.Restrictions,
                PostGroupFilterGroups = logView.PostGroupFilterGroups,
                LogicalOperators = logicalOperators,
                MathematicalOperators = mathematicalOperators,
                CurrentUserIsAdministrator = IsAdministrator,
                LogDatabases = logDatabases,
                DisplayGroupSummary = displayGroupSummary,
                GroupCountFilter = logView.GroupCountFilter,
                GroupHeaderLastEvent = groupHeaderLastEvent,
                GroupSortByDescending = groupSortByDescending
            }, null);
        }
    }
}
