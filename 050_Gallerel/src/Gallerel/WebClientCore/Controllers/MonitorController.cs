/*
 * Renders the monitoring pages of the web client: the monitor view index, a single monitor view
 * with its columns and filters, resource history and details pages, knowledge articles, and file
 * downloads produced by resource actions. Each action fetches JSON from the Web API through
 * GetDataService, converts it to model objects, and hands those to a Razor view or partial view,
 * with extra values passed through ViewBag. MonitorView runs its two API calls in parallel, then
 * checks existence, permission and deletion in that order before building the view model. Failures
 * are turned into error views that carry the full Web API address from GetWebApiUri.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Hosting;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Authorization.Model;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Services;

namespace Gallerel.WebClientCore.Controllers
{
    /// <summary>
    /// Every action needs the MonitorViews authorization policy, and the ViewBag filter's Order of
    /// int.MinValue puts it ahead of any filter with a higher Order.
    /// </summary>
    [GallerelActivePart(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.Monitoring)]
    [Authorize(Policy = "MonitorViews")]
    [ViewBagActionFilter(Order = int.MinValue)]
    public class MonitorController : Controller
    {
        internal static string RoutePrefix = "Monitor";

        /// <summary>
        /// Used only on the resource and single monitor view fetches: date strings are parsed as
        /// DateTimeOffset and kept in UTC, and reference loops are skipped instead of throwing
        /// during serialization.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new()
        {
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        private readonly ILogger<MonitorController> _logger;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly GetDataService _getDataService;
        private readonly ScopedSettings _scopedSettings;
        private readonly Helpers.CommonApiHelper _commonApiHelper;

        /// <summary>
        /// All dependencies come from dependency injection; only the API helper is null-checked, so
        /// a missing helper fails at construction rather than later when an error view is built.
        /// </summary>
        public MonitorController(
           ILogger<MonitorController> logger,
           IWebHostEnvironment webHostEnvironment,
           GetDataService getDataService,
           ScopedSettings scopedSettings,
           Helpers.CommonApiHelper commonApiHelper)
        {
            _logger = logger;
            _webHostEnvironment = webHostEnvironment;
            _getDataService = getDataService;
            _scopedSettings = scopedSettings;
            _commonApiHelper = commonApiHelper ?? throw new ArgumentNullException(nameof(commonApiHelper));
        }

        /// <summary>
        /// Nullable query values become text so the view gets either the number's digits or the
        /// word null, e.g. statusCode=3 gives "3" and a missing integrationId gives "null";
        /// OptionTrueFalse is always the text "false" here.
        /// </summary>
        public ActionResult Index(int? statusCode = null, int? integrationId = null)
        {
            string statusCodeParam = "null";
            if (statusCode.HasValue)
                statusCodeParam = statusCode.Value.ToString();

            string integrationIdParam = "null";
            if (integrationId.HasValue)
                integrationIdParam = integrationId.Value.ToString();

            return View(new Models.Widget.WidgetGrapIdStatusCodeViewModel { StatusCode = statusCodeParam, IntegrationId = integrationIdParam, OptionTrueFalse = "false" });
        }

        [Route("Monitor/MonitorView/{id}")]
        public async Task<ActionResult> MonitorView(int id,
            [FromServices] BrandingService brandingService)
        {
            // The ViewBag defaults are set first so the view finds consistent values on every path
            // that returns it, including the error paths.
            try
            {
                ViewBag.MermaidAutoStart = false;
                ViewBag.MonitorViewId = id;
                ViewBag.DashboardIFrame = false;
                ViewBag.AllowScripts = false;

                // Both API calls start before either is awaited so they run at the same time;
                // after WhenAll, reading .Result cannot block, and a failure in either call is
                // rethrown by the await and lands in the catch blocks below.
                var mvTask = _getDataService.GetDataInApiCollection($"api/MonitorViews/{id}/?extractCustomValues=true");

                var displayFieldsTask = _getDataService.GetDataInApiCollection($"api/MonitorViews/{id}/Fields");

                await Task.WhenAll(mvTask, displayFieldsTask);

                var monitorView = mvTask.Result.ToObject<MonitorView>();

                // A missing view gives a 404 page; this check has to come before the permission
                // check, which reads members of monitorView.
                if (monitorView is null)
                {
                    var errViewModel1 = _commonApiHelper.GetErrorObject((int)HttpStatusCode.NotFound, HttpStatusCode.NotFound.ToString(), $"Monitor view with the provided Id '{id}' doesn't exist.");
                    return View("Error/Index", errViewModel1);
                }

                // Open permission is checked before IsDeleted, so a user without access sees the
                // unauthorized page even for a deleted view.
                if (monitorView.IsPermitted(PermissionObjectTypes.MonitorView_OpenView))
                {
                    if (monitorView.IsDeleted)
                    {
                        // Monitor View has been deleted.

                        var errViewModel2 = _commonApiHelper.GetErrorObject((int)HttpStatusCode.Forbidden, HttpStatusCode.Forbidden.ToString(), "This Monitor View has been deleted");
                        return View("Error/Index", errViewModel2);
                    }

                    var displayFields = displayFieldsTask.Result.ToObject<List<DisplayField>>();

                    // Check if a plugin page exists in the Plugins/MonitorViews folder of the content root.

                    bool dashboardPluginsEnabled = await brandingService.IsDashboardPluginsEnabled();

                    // The plugin frame is used only when the branding setting is on, the folder
                    // exists, and a file named after the id exists there, e.g. id 7 needs
                    // Plugins/MonitorViews/7.html under the content root.
                    if (dashboardPluginsEnabled)
                    {
                        // Only enabled if system parameter are set to true.

                        var path = $"{_webHostEnvironment.ContentRootPath}/Plugins/MonitorViews";

                        var message = "Checking Monitor Views Plugins folder: '" + path + "'";

                        _logger.LogDebug(message);

                        ViewBag.DashboardIFrame = ((System.IO.Directory.Exists(path)) && (System.IO.Directory.GetFiles(path, $"{id}.html").Any()));

                        // The script setting is fetched only when a plugin page will actually be
                        // framed, which saves an API call otherwise.
                        if (ViewBag.DashboardIFrame == true)
                        {
                            // Check if AllowScripts is set in DashboardPluginSettings system parameter.
                            ViewBag.AllowScripts = await GetAllowScriptsSetting();
                        }
                    }

                    // Any field that the loop below does not find keeps the value 0 in the filter
                    // string.
                    int resourceNameFieldId = 0;
                    int statusCodeFieldId = 0;
                    int logTextFieldId = 0;
                    int logTextMathematicalOperatorId = 0;
                    int statusCodeMathematicalOperatorId = 0;
                    int messageTypeMathematicalOperatorId = 0;

                    // Only ResourceDetail fields named LogText, StatusCode or Name count. LogText
                    // and Name take the operator shown as "Contains" and StatusCode the one shown
                    // as "="; when several fields share a name, the last one wins.
                    foreach (DisplayField field in displayFields)
                    {
                        if (field.DisplayFieldType == DisplayFieldType.ResourceDetail && field.ResourceDetail != null)
                        {
                            if (field.ResourceDetail.Name == "LogText")
                            {
                                logTextFieldId = field.ResourceDetail.ResourceDetailId;

                                var filtererdMatchingOperators = field.ResourceDetail.MathematicalOperators.FirstOrDefault(m => m.DisplayName == "Contains");

                                if (filtererdMatchingOperators != null)
                                {
                                    logTextMathematicalOperatorId = filtererdMatchingOperators.MathematicalOperatorId;
                                }
                            }
                            else if (field.ResourceDetail.Name == "StatusCode")
                            {
                                statusCodeFieldId = field.ResourceDetail.ResourceDetailId;

                                var filtererdMatchingOperators = field.ResourceDetail.MathematicalOperators.FirstOrDefault(m => m.DisplayName == "=");

                                if (filtererdMatchingOperators != null)
                                {
                                    statusCodeMathematicalOperatorId = filtererdMatchingOperators.MathematicalOperatorId;
                                }
                            }
                            else if (field.ResourceDetail.Name == "Name")
                            {
                                resourceNameFieldId = field.ResourceDetail.ResourceDetailId;

                                var filtererdMatchingOperators = field.ResourceDetail.MathematicalOperators.FirstOrDefault(m => m.DisplayName == "Contains");

                                if (filtererdMatchingOperators != null)
                                {
                                    // The operator found for the Name field is stored here and
                                    // written into the resourceName entry of the filter string.
                                    messageTypeMathematicalOperatorId = filtererdMatchingOperators.MathematicalOperatorId;
                                }
                            }
                        }
                    }

                    // Doubled braces are literal braces in the interpolated string. With LogText
                    // field 12 and operator 3 the result starts {logText:{id:12,
                    // mathematicalOperatorId:3 }, and the keys are not quoted.
                    string historyFilters = $"{{logText:{{id:{logTextFieldId}, mathematicalOperatorId:{logTextMathematicalOperatorId} }}," +
                               $" statusCode:{{id:{statusCodeFieldId}, mathematicalOperatorId:{statusCodeMathematicalOperatorId}}}," +
                               $" resourceName:{{id:{resourceNameFieldId}, mathematicalOperatorId:{messageTypeMathematicalOperatorId}}} }}";

                    // For id 7 this gives { monitorViewIds:[7], alarmPluginIds: [] }, which limits
                    // notifications to this monitor view.
                    string notificationsFields = $"{{ monitorViewIds:[{id}], alarmPluginIds: [] }}";

                    bool scopedAlarmAccount = false;

                    // Alarm Plugins

                    if (_scopedSettings.Settings.CurrentUser.Roles.Any(r => r.RoleId == 0) == false)
                    {
                        if (monitorView.IsPermitted(PermissionObjectTypes.Alarm_Create_Update_Delete_Self_Permissions) ||
                            monitorView.IsPermitted(PermissionObjectTypes.Alarm_Create_Update_Delete_Any_Permissions) ||
                            monitorView.IsPermitted(PermissionObjectTypes.Alarm_SendPersonalTestNotification) ||
                            monitorView.IsPermitted(PermissionObjectTypes.Alarm_Get_Pending_Remove_Permission))
                        {
                            // Any Alarm related permission, is group as single value
                            scopedAlarmAccount = true;
                        }
                    }
                    else
                    {
                        scopedAlarmAccount = true;
                    }

                    var viewModel = new MonitorViewDetailsViewModel
                    {
                        MonitorView = monitorView,
                        HistoryFilters = historyFilters,
                        NotificationsFields = notificationsFields,
                        ShowActionsButton = scopedAlarmAccount,
                        BredcrumbPageTitle = monitorView.Name,
                        BredcrumbPageUrl = $"/Monitor/MonitorView/{id}"
                    };

                    // Column source depends on the view's setting: its own customized columns, the
                    // columns of the display-field configuration it references, or the fixed list
                    // below. Both configured lists are sorted by Order before use.
                    if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.UseDefaultMonitorViewConfiguration)
                    {
                        viewModel.Columns = monitorView.CustomizedColumns.OrderBy(cc => cc.Order).ToList();
                    }
                    else if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.UseResourceIdentifierMonitorViewConfiguration)
                    {
                        // The null-forgiving operators only silence compiler warnings; a view in
                        // this mode with no configuration still throws at run time, and the
                        // general catch turns that into the 500 page.
                        viewModel.Columns = monitorView!.CustomizedColumnsDisplayFieldConfiguration!.DisplayFields.OrderBy(cc => cc.Order).ToList();
                    }
                    else
                    {
                        // Default

                        List<DisplayField> displayFields1 =
                        [
                            new()
                            {
                                // The fallback columns carry only names and labels, with no
                                // ResourceDetailId, and their Order values 0 to 5 fix the column
                                // sequence.
                                Order = 0,
                                DisplayFieldType = DisplayFieldType.ResourceDetail,
                                ResourceDetail = new ResourceDetail()
                                {
                                    Name = "StatusCode",
                                    DisplayName = ""
                                }
                            },
                            new()
                            {
                                Order = 1,
                                DisplayFieldType = DisplayFieldType.ResourceDetail,
                                ResourceDetail = new ResourceDetail()
                                {
                                    Name = "Name",
                                    DisplayName = "Name"
                                }
                            },
                            new()
                            {
                                Order = 2,
                                DisplayFieldType = DisplayFieldType.ResourceDetail,
                                ResourceDetail = new ResourceDetail()
                                {
                                    Name = "MonitorAgent",
                                    DisplayName = "Monitoring Agent"
                                }
                            },
                            new()
                            {
                                Order = 3,
                                DisplayFieldType = DisplayFieldType.ResourceDetail,
                                ResourceDetail = new ResourceDetail()
                                {
                                    Name = "Category",
                                    DisplayName = "Category"
                                }
                            },
                            new()
                            {
                                Order = 4,
                                DisplayFieldType = DisplayFieldType.ResourceDetail,
                                ResourceDetail = new ResourceDetail()
                                {
                                    Name = "Application",
                                    DisplayName = "Application"
                                }
                            },
                            new()
                            {
                                Order = 5,
                                DisplayFieldType = DisplayFieldType.ResourceDetail,
                                ResourceDetail = new ResourceDetail()
                                {
                                    Name = "LogText",
                                    DisplayName = "Log Text"
                                }
                            }
                        ];

                        viewModel.Columns = displayFields1;
                    }

                    return View(viewModel);
                }
                else
                {
                    string apiString = GetWebApiUri($"api/MonitorViews/{id}");

                    // A user without open permission gets the unauthorized page rather than an
                    // HTTP 401 response, so the request itself still completes normally.
                    var errViewModel2 = _commonApiHelper.GetErrorObject((int)HttpStatusCode.Unauthorized, HttpStatusCode.Unauthorized.ToString(), "You are not authorized to access this Monitor View");
                    return View("Error/Index", errViewModel2);
                }
            }
            catch (HttpRequestException weex)
            {
                string apiString = GetWebApiUri($"api/MonitorViews/{id}");

                // The error page is rendered inside the normal site layout.
                ViewBag.UseLayout = true;

                var (errorView, errorModel) = weex.CreatePartialViewErrorFromWebException(false, [apiString]);

                return View(errorView, errorModel);
            }
            catch (Exception ex)
            {
                string apiString = GetWebApiUri($"api/MonitorViews/{id}");

                var errViewModel = ex.CreatePartialViewError500FromException(false, "Error in Monitor View Details", [apiString]);

                return View("Error/500", errViewModel);
            }
        }

        /// <summary>
        /// Prefixes a relative API path with the configured Web API base address, e.g.
        /// api/MonitorViews/7 becomes {base}/api/MonitorViews/7; it is used only to report
        /// addresses in error views.
        /// </summary>
        private string GetWebApiUri(string apiCall)
        {
            return $"{Gallerel.ServiceDefaults.Constants.ProjectConstants.WebApiCore.BaseAddressUri}/{apiCall}";
        }

        /// <summary>
        /// Has no exception handling, so any API or conversion failure goes to the app's global
        /// error handling.
        /// </summary>
        public async Task<ActionResult> ResourceHistoryDetails(int id, int? monitorViewId = null)
        {
            ViewBag.ResourceId = id;

            var resourceCollection = await _getDataService.GetDataInApiCollection($"api/Resources/{id}", _jsonSerializerSettings);
            var resource = resourceCollection.ToObject<Resource>();

            // Resource name and agent environment fall back to empty strings so the macro values
            // in ViewBag are never null.
            ViewBag.ResourceMacroName = resource.Name ?? string.Empty;
            ViewBag.ResourceMacroType = resource.GetConfigItemType().ToString();
            ViewBag.ResourceMacroEnvironment = resource.MonitorAgent?.Environment ?? string.Empty;

            // ViewBag gets either the number or the text "null", so the view can always read a
            // value.
            if (monitorViewId.HasValue)
            {
                ViewBag.MonitorViewId = monitorViewId.Value;
            }
            else
            {
                ViewBag.MonitorViewId = "null";
            }

            MonitorView? view = null;

            if (monitorViewId.HasValue)
            {
                var viewCollection = await _getDataService.GetDataInApiCollection($"api/MonitorViews/{monitorViewId}", _jsonSerializerSettings);
                view = viewCollection.ToObject<MonitorView>();
            }

            return View(new Models.ResourceDetailViewModel { Resource = resource, MonitorView = view });
        }

        /// <summary>
        /// Same data as ResourceHistoryDetails, but rendered as a partial view, and without the
        /// macro values in ViewBag.
        /// </summary>
        public async Task<ActionResult> ResourceHistoryDetailsPartialAsync(int id, int? monitorViewId = null)
        {
            try
            {
                ViewBag.ResourceId = id;

                if (monitorViewId.HasValue)
                {
                    ViewBag.MonitorViewId = monitorViewId;
                }
                else
                {
                    ViewBag.MonitorViewId = "null";
                }

                MonitorView? view = null;

                if (monitorViewId.HasValue)
                {
                    var viewCollection = await _getDataService.GetDataInApiCollection($"api/MonitorViews/{monitorViewId}", _jsonSerializerSettings);
                    view = viewCollection.ToObject<MonitorView>();
                }

                var resourceCollection = await _getDataService.GetDataInApiCollection($"api/Resources/{id}", _jsonSerializerSettings);
                var targetResource = resourceCollection.ToObject<Resource>();

                return PartialView("Monitor/ResourceHistoryDetailsPartial", new ResourceDetailViewModel { Resource = targetResource, MonitorView = view });
            }
            catch (Exception ex)
            {
                ViewBag.StatusCode = 500;
                Response.StatusCode = 500;

                var errViewModel = Helpers.ErrorHelper.CreateError500ViewModelFromException(ex, false, "Error in Resource History Details Partial", [], "");

                return PartialView("Error/500", errViewModel);
            }
        }

        /// <summary>
        /// Articles are optional for this page: a 401 sets ArticlesUnauthorized, other HTTP errors
        /// leave the list empty, and only exceptions that are not HTTP request errors stop the
        /// action.
        /// </summary>
        public async Task<ActionResult> ResourceDetails(int id, int? monitorViewId = null)
        {
            ViewBag.ResourceId = id;

            List<Article> articles = [];
            bool articlesUnauthorized = false;

            try
            {
                // A null monitorViewId is sent as an empty monitorViewId= parameter.
                var articlesCollection = await _getDataService.GetDataInApiCollection($"api/Articles/ListByResource?resourceId={id}&monitorViewId={monitorViewId}");
                articles = articlesCollection.ToObject<List<Article>>();
            }
            catch (HttpRequestException httpEx)
            {
                if (httpEx.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    articlesUnauthorized = true;
                }
            }


            ViewBag.ArticlesUnauthorized = articlesUnauthorized;

            // This fetch and the monitor view fetch below have no catch, so their failures stop
            // the action.
            var resourceCollection = await _getDataService.GetDataInApiCollection($"api/Resources/{id}", _jsonSerializerSettings);
            var resource = resourceCollection.ToObject<Resource>();

            ViewBag.Articles = articles;

            ViewBag.MonitorViewId = monitorViewId;

            // The first article's id, or the text "null" when there are none, gives the view an
            // initial article to show.
            if (articles.Count > 0)
            {
                var article = articles.First();
                ViewBag.FirstArticleId = article.ArticleId;
            }
            else
            {
                ViewBag.FirstArticleId = "null";
            }

            // This overrides the value set a few lines above, so the page always gets the number
            // or the text "null".
            if (monitorViewId.HasValue)
            {
                ViewBag.MonitorViewId = monitorViewId;
            }
            else
            {
                ViewBag.MonitorViewId = "null";
            }

            MonitorView? view = null;

            if (monitorViewId.HasValue)
            {
                var viewCollection = await _getDataService.GetDataInApiCollection($"api/MonitorViews/{monitorViewId}", _jsonSerializerSettings);
                view = viewCollection.ToObject<MonitorView>();
            }

            return View(new Models.ResourceDetailViewModel { Resource = resource, MonitorView = view });
        }

        /// <summary>
        /// Returns the article as a partial view; all three ids go to the API as given, and errors
        /// are not caught here.
        /// </summary>
        public async Task<ActionResult> Article(int articleId, int resourceId, int monitorViewId)
        {
            // Fetch a single Article.
            var articleCollection = await _getDataService.GetDataInApiCollection($"api/Articles/{articleId}?resourceId={resourceId}&monitorViewId={monitorViewId}");
            var article = articleCollection.ToObject<Article>();

            return PartialView(article);
        }

        /// <summary>
        /// Downloads a file for the specified Resource and ActionDefinition.
        /// </summary>
        /// <param name="monitorViewId">The unique Id of the Monitor View.</param>
        /// <param name="resourceId">The unique Id of the Resource.</param>
        /// <param name="actionName">The ActionName from the ActionDefinition Model.</param>
        /// <param name="identifier">Optional Resource Identifier.</param>
        /// <returns>PartialView with error details if exception occurs.</returns>
        public async Task<ActionResult> ResourceActionDownload(int monitorViewId, int resourceId, string actionName, string identifier = "")
        {
            // Declared outside the try so the catch can report the address even when the failure
            // happens before the download call.
            var apiString = ""; // In catch scope.

            try
            {
                // actionName and identifier are URL-escaped so spaces, ampersands or equals signs
                // cannot break the query string; a null actionName is sent as empty, and an empty
                // identifier is left out.
                apiString = $"api/Resources/{resourceId}/ExecuteDownloadAction?monitorViewId={monitorViewId}&actionName={Uri.EscapeDataString(actionName ?? string.Empty)}";

                if (!string.IsNullOrEmpty(identifier))
                {
                    apiString += "&identifier=" + Uri.EscapeDataString(identifier);
                }

                var result = await _getDataService.GetActionDownloadDataAsStringAsync(apiString);

                // Decompress the file content (due to Transport protocol Response limitations).
                MemoryStream decompressedStream;

                // The compressed response stream is disposed when the block ends, but the
                // decompressed MemoryStream is not, because FileStreamResult disposes it after
                // writing the response.
                using (var compressedStream = result.Content)

                using (var zip = new GZipStream(compressedStream, CompressionMode.Decompress))
                {
                    decompressedStream = new MemoryStream();

                    Streams.CopyTo(zip, decompressedStream);

                    // The position is reset to 0 so File streams the content from the start;
                    // without it the client would get an empty file.
                    decompressedStream.Position = 0;
                }

                // Return the decompressed file to the client.
                return File(decompressedStream, result.ContentType, result.Filename);
            }
            catch (HttpRequestException weex)
            {
                // Only HTTP request errors become the download error partial; other exceptions
                // propagate.
                var errorModel = weex.CreatePartialViewDownloadErrorFromException(false, [GetWebApiUri(apiString)], true);

                return PartialView("Error/Index_FileDownloadError", errorModel);
            }
        }

        /// <summary>
        /// AllowScripts comes from the DashboardPluginSettings system parameter. A missing or null
        /// parameter, or any exception (which is logged as a warning), makes the method return
        /// true; only a successfully parsed parameter supplies its own value.
        /// </summary>
        private async Task<bool> GetAllowScriptsSetting()
        {
            try
            {
                var paramsCollectionParams = await _getDataService.GetDataInApiCollection("api/systemParameters/DashboardPluginSettings");

                if (paramsCollectionParams != null)
                {
                    var paramsObject = paramsCollectionParams.ToObject<DashboardPluginSettings>();
                    if (paramsObject != null)
                    {
                        // if property is not set, AllowScripts will be false.
                        return paramsObject.AllowScripts;
                    }
                }
            }
            catch (Exception exp)
            {
                _logger.LogWarning(exp, "Could not parse DashboardPluginSettings system parameter, using default for AllowScripts");
            }

            return true;
        }
    }
}
