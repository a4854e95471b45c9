/*
 * Helpers for the log search form that turn a search exception into an error view, build an
 * unauthorized error view, and load a log view with its time intervals from the web API.
 * SearchFormErrorResult chooses the view by exception type. Mathematical-operator and search-field
 * exceptions render full error views with status 500 and extra details for administrators. HTTP
 * and any other exceptions are logged and rendered as partial views that list the log-views API
 * URI. GetLogViewIncludingTimeIntervals makes a second API call only when the loaded log view has
 * a time interval config.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Exceptions;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models.Error;

using Gallerel.WebClientCore.Helpers;

namespace Gallerel.WebClientCore.Controllers {
    public partial class LogController : Controller {
        /// <summary>
        /// The switch tests cases top to bottom, so the specific exception types must stay above
        /// the default case, which catches everything not matched; id is the log view id used in
        /// the administrator link and ViewBag.
        /// </summary>
        private ActionResult SearchFormErrorResult(Exception exception, int id) {
            switch (exception) {
                case MathematicalOperatorException mathematicalOperatorException: {
                    ViewBag.Title = "Error in Search Form, Mathematical Operator";
                    ViewBag.UseLayout = false;
                    ViewBag.Message = mathematicalOperatorException.Message;

                    // Only administrators get a button linking to the admin edit page of this log
                    // view; other users see just the exception message.
                    if (IsAdministrator) {
                        var editLogViewUrl = Url.Content($"~/Admin/LogView/{id}");
                        ViewBag.HtmlMessage = $"<br /><a href=\"{editLogViewUrl}\" class=\"btn btn-default\"><i class=\"fa fa-pen-to-square\"></i> Edit Log View</a>";
                    }

                    ViewBag.ApiUrl = "";

                    Response.StatusCode = StatusCodes.Status500InternalServerError;

                    return View("Error/500", ErrorHelper.CreateError500ViewModelFromException(mathematicalOperatorException, false, ViewBag.Title, new List<string>(), message: mathematicalOperatorException.Message));
                }
                case Gallerel.WebClientCore.Exceptions.SearchFieldException searchFieldException: {
                    ViewBag.Title = "Error in Search Form, Search Field";
                    ViewBag.UseLayout = false;
                    ViewBag.Message = searchFieldException.Message;
                    // Both ids are reset to null first so non-administrators never receive them;
                    // they are filled in only inside the IsAdministrator check below.
                    ViewBag.SearchFieldId = null;
                    ViewBag.LogViewId = null;

                    var errorViewModel = new ErrorViewModel {
                        ErrorFromWebApi = true,
                        Exception = searchFieldException.ToString(),
                        Message = searchFieldException.Message,
                        StatusCode = StatusCodes.Status500InternalServerError,
                        Title = ViewBag.Title
                    };

                    if (IsAdministrator) {
                        ViewBag.SearchFieldId = searchFieldException.SearchFieldId;
                        ViewBag.LogViewId = id;
                    }

                    ViewBag.ApiUrl = "";

                    Response.StatusCode = StatusCodes.Status500InternalServerError;

                    return View("Error/500SearchFieldException", errorViewModel);
                }
                // HTTP failures are logged and shown as a partial view, so unlike the two cases
                // above they do not set ViewBag fields or the response status here.
                case HttpRequestException httpRequestException: {
                    // The URI passed into the error model is the first page of 50 log views
                    // filtered by role, not necessarily the request that failed.
                    var uri = GetWebApiUri("api/logViews?includeDeleted=false&numberOfItems=50&page=1&byRole=true");
                    _logger.LogError(httpRequestException, "Error in Search");

                    (string ViewName, ErrorViewModel Model) = httpRequestException.CreatePartialViewErrorFromWebException(false, new List<string> { uri });

                    return PartialView(ViewName, Model);
                }
                default: {
                    var uri = GetWebApiUri("api/logViews?includeDeleted=false&numberOfItems=50&page=1&byRole=true");
                    _logger.LogError(exception, "Error in Search");

                    ErrorViewModel errorViewModel = exception.CreatePartialViewError500FromException(false, "Error in Search Form", new List<string> { uri }, "");

                    return PartialView("Error/500", errorViewModel);
                }
            }
        }

        /// <summary>
        /// Builds a 401 error marked as a user error; noLayout is copied into the view model so the
        /// view can render without the site layout.
        /// </summary>
        private ActionResult UnauthorizedToAccessThisLogView(int id, bool noLayout = false)
        {
            var errorViewModel = new ErrorViewModel
            {
                ErrorFromWebApi = false,
                Exception = null,
                NoLayout = noLayout,
                StatusCode = 401,
                Title = "Unauthorized",
                Message = $"Unauthorized to access Log View with Id: {id}",
                ErrorFromUser = true
            };

            return View("Error/Index", errorViewModel);
        }

        /// <summary>
        /// Throws a plain Exception when the API response converts to a null LogView, so callers
        /// must handle that failure.
        /// </summary>
        private async Task<LogView> GetLogViewIncludingTimeIntervals(int id)
        {
            var logViewUri = $"api/logViews/{id}";

            var response = await _getDataService.GetDataInApiCollection(logViewUri, _jsonSerializerSettings, null!, CancellationToken.None);
            var logView = response.ToObject<LogView>();

            if (logView == null)
            {
                throw new Exception($"Could not find Log View matching the provided id: {id}");
            }

            // Time intervals come from a separate TimeIntervalConfigurations endpoint keyed by the
            // config id; a log view without a config skips this call.
            if (logView.TimeIntervalConfig != null)
            {
                // Get Time intervals...
                var timeIntervalsUri = $"api/TimeIntervalConfigurations/{logView.TimeIntervalConfig.TimeIntervalConfigId}";
                var responseTimeIntervals = await _getDataService.GetDataInApiCollection(timeIntervalsUri, _jsonSerializerSettings, null!, CancellationToken.None);
                var timeIntervalConfig = responseTimeIntervals?.ToObject<TimeIntervalConfig>();

                // If the second response or its conversion is null, TimeIntervals is overwritten
                // with null rather than left as loaded.
                logView.TimeIntervalConfig.TimeIntervals = timeIntervalConfig?.TimeIntervals;
            }

            return logView;
        }
    }
}
