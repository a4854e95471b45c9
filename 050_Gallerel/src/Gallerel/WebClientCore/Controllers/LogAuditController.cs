/*
 * Serves the administrator log audit screens. Index shows the page only when the current user
 * holds a role with RoleId 0 and otherwise renders a 403 error partial. Search forwards the
 * caller's JSON search document to the web API's LogAudits search endpoint through GetDataService.
 * It turns the returned collection into LogAudit items plus paging data and renders them as a
 * result partial, together with a copyable API URL whose base comes from GetWebApiBaseUrl. Every
 * failure in Search, from unreadable JSON to an API error, is caught and rendered as the error
 * view.
 */
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models.Error;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Api.v4.LogAuditSearch;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers
{
    /// <summary>
    /// The minimum Order makes the ViewBag filter run ahead of other filters of its scope for every
    /// action here.
    /// </summary>
    [ViewBagActionFilter(Order = int.MinValue)]
    public class LogAuditController : Controller
    {
        private readonly ILogger<LogAuditController> _logger;
        private readonly GetDataService _getDataService;
        private readonly ScopedSettings _scopedSettings;
        /// <summary>
        /// Settings snapshot read per request, which supplies the configured web API endpoint used
        /// for the copyable URL.
        /// </summary>
        private readonly IOptionsSnapshot<ServicesSettingsModel> _servicesSettingsModelSnapshot;

        public LogAuditController(
            ILogger<LogAuditController> logger,
            GetDataService getDataService,
            ScopedSettings scopedSettings,
            IOptionsSnapshot<ServicesSettingsModel> servicesSettingsModelSnapshot)
        {
            this._logger = logger;
            this._getDataService = getDataService;
            this._scopedSettings = scopedSettings;
            _servicesSettingsModelSnapshot = servicesSettingsModelSnapshot;
        }

        /// <summary>
        /// Picks the base URL shown to the user: the configured WebApiCoreEndpoint when it is set
        /// and parses, otherwise the base URI of the current request.
        /// </summary>
        private Uri GetWebApiBaseUrl()
        {
            var configured = _servicesSettingsModelSnapshot?.Value?.WebApiCoreEndpoint;
            if (!string.IsNullOrWhiteSpace(configured))
            {
                try
                {
                    // Trailing slashes are trimmed and exactly one is added back, so a value
                    // ending in "//" or in no slash both end in a single "/". This lets a relative
                    // API path be appended directly.
                    return new Uri(configured.TrimEnd('/') + "/");
                }
                catch
                {
                }
            }

            // Reached when the setting is missing or blank, or when it is not a valid absolute URI
            // and the constructor's exception was swallowed above.
            return this.HttpContext.GetBaseRequestUri();
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult Index()
        {
            // Beyond the Administrator policy, the page needs a role whose RoleId is 0. Without
            // one, the user gets the error partial rather than a redirect.
            if (this._scopedSettings.Settings.CurrentUser.Roles.Any(r => r.RoleId == 0))
            {
                return View();
            }
            else
            {
                var error = new ErrorViewModel
                {
                    ErrorFromWebApi = false,
                    StatusCode = Microsoft.AspNetCore.Http.StatusCodes.Status403Forbidden
                };

                return PartialView("Error/Index", error);
            }
        }

        [Authorize(Policy = "Administrator")]
        [OutputCache(VaryByQueryKeys = new[] { "*" }, Duration = 5, NoStore = true)]
        public async Task<ActionResult> Search(string searchJson, bool isInModal = false)
        {
            try
            {
                // Parsed only to echo Page and NumberOfItems back into the view model. If
                // searchJson is null or not valid JSON, the exception lands in the catch below and
                // becomes a 500 view.
                LogAuditSearchJson logAuditJson = JsonConvert.DeserializeObject<LogAuditSearchJson>(searchJson);
                // The raw JSON is URL-encoded as a whole so that its braces, quotes and ampersands
                // survive as a single query value.
                var encodedSearchJson = Flurl.Url.Encode(searchJson);
                var httpRequestResult = "api/LogAudits/Search?searchJson=" + encodedSearchJson;

                ApiCollection apiResponse = await this._getDataService.GetDataInApiCollection(httpRequestResult);

                // A null response and a response carrying an error are both sent to the throw
                // below.
                if (apiResponse != null && apiResponse.Collection.Error == null)
                {
                    // The pagination is output by ToObject. When it comes back null, the total
                    // shown is 0.
                    List<LogAudit> _logAuditItems = apiResponse.ToObject<List<LogAudit>>(out Pagination pagination);
                    // CopyApiUrl is this base followed by the relative request path, for example
                    // base "…/" plus "api/LogAudits/Search?searchJson=…". NumberOfItemsFound
                    // counts only the items on this page.
                    var copyUrlBase = GetWebApiBaseUrl();

                    return PartialView("LogAudit/SearchResult", new LogAuditSearchResultViewModel
                    {
                        IsInModal = isInModal,
                        CopyApiUrl = copyUrlBase + httpRequestResult,
                        LogAudits = _logAuditItems,
                        TotalNumberOfItemsAvailable = pagination != null ? pagination.TotalNumberOfItemsAvailable : 0,
                        NumberOfItemsFound = _logAuditItems.Count,
                        Page = logAuditJson.Page,
                        NumberOfItems = logAuditJson.NumberOfItems
                    });
                }
                else
                {
                    // The API's error message, which may be null, becomes the exception message
                    // that the catch shows with status 500.
                    throw new Exception(apiResponse?.Collection?.Error?.Message);
                }
            }
            catch (Exception exception)
            {
                // Only an exact HttpException keeps its own status code. Any other exception type,
                // including subclasses, falls through to the generic 500 view.
                if (exception.GetType() == typeof(System.Web.HttpException))
                {
                    var httpException = (System.Web.HttpException)exception;

                    return View("~/Views/Error/Index.cshtml", new ErrorViewModel
                    {
                        StatusCode = httpException.GetHttpCode(),
                        Exception = httpException.Message,
                        NoLayout = true
                    });
                }

                // Both error paths render the full error view with NoLayout set, since the result
                // is loaded into an existing page.
                return View("~/Views/Error/Index.cshtml", new ErrorViewModel
                {
                    StatusCode = 500,
                    Exception = exception.Message,
                    NoLayout = true
                });
            }
        }
    }
}
