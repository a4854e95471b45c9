using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models.Error;

namespace Gallerel.WebClientCore.Controllers
{
    /// <summary>
    /// This controller is when Web API throws Unauthorized then a redirect to the start page will happen
    /// </summary>

    public class ErrorController : Controller
    {
        readonly ILogger<ErrorController> _logger;
        readonly GetDataService _getDataService;

        public ErrorController(ILogger<ErrorController> logger, GetDataService getDataService)
        {
            this._logger = logger;
            this._getDataService = getDataService;
        }

        /// <summary>
        /// Show error page
        /// </summary>
        /// <param name="url">The accessed url (not host)</param>
        /// <param name="method">The method used (ex. "post" or "get")</param>
        /// <param name="title">Title of the Error</param>
        /// <param name="you">Specify if user has typed in incorrect URL</param>
        /// <param name="webApi">Indicate that Web API generated this Error, styling is different</param>
        /// <param name="webClient">Indicate that the Web Client generated this Error, styling is different</param>
        /// <param name="statusCode">Error status</param>
        /// <param name="exception">Exception message</param>
        /// <param name="exceptionEncoded">Exception message URL encoded</param>
        /// <param name="message">Message</param>
        /// <param name="messageEncoded">Message URL encoded</param>
        /// <param name="useLayout">Set to false if you want to call Error Page from Javascript with no header and box</param>
        /// <returns></returns>
        [ViewBagActionFilter]
        public async Task<ActionResult> Index(bool you = false,
            bool webClient = false,
            bool webApi = false,
            int statusCode = -1,
            string exception = null,
            string exceptionEncoded = null,
            string title = "",
            string message = "",
            string messageEncoded = "",
            string url = "",
            string method = "",
            bool? useLayout = null)
        {

            // Encoded variants take precedence over the plain parameters, so a message passed both
            // ways shows the decoded one.
            if (!string.IsNullOrWhiteSpace(messageEncoded))
                message = Flurl.Url.Decode(messageEncoded, false);

            if (!string.IsNullOrWhiteSpace(exceptionEncoded))
                exception = Flurl.Url.Decode(exceptionEncoded, false);

            // Status code and origin flags are copied unchanged, and the switch below fills in
            // title and message per code.
            var viewModel = new ErrorViewModel

            {
                ErrorFromWebApi = webApi,
                ErrorFromUser = you,
                ErrorFromWebClient = webClient,
                Exception = exception,
                Title = title,
                StatusCode = statusCode
            };


            switch (statusCode)
            {
                // A 401 with readable settings means the user can still reach the Web API, so they
                // are sent to the start page instead of seeing an error.
                case 401:
                    try
                    {
                        // The settings call may itself throw when authorization is gone, which is
                        // the only path that sets the 401 title and message.
                        var settings = await this.GetSettingsAsync();
                        if (settings != null)
                        {
                            return this.RedirectToAction("Index", "Home");
                        }
                    }
                    catch (System.Exception exc)
                    {

                        // Logged at trace level because an expected failure of the settings call
                        // is what leads to the error page.
                        _logger.LogTrace(exc, exc.Message);
                        viewModel.Title = "Unauthorized";
                        viewModel.Message = $"Authorization failed. Please try again.";
                    }

                    break;

                case 403:
                    viewModel.Title = "Forbidden";
                    viewModel.Message = $"You do not have access to this resource. Method: {method}, URL: {url}";
                    break;

                // For 426 (expired or invalid product key), the page can show extra content to a
                // global administrator.
                case 426:
                    var IsGlobalAdministratorUser = false;

                    // Unlike the 401 case, this call is not wrapped, so a failing settings request
                    // is not caught here.
                    var settings1 = await this.GetSettingsAsync();
                    if (settings1 != null)
                    {
                        // Role id 0 is treated as global administrator, and missing user or roles
                        // count as not an administrator.
                        IsGlobalAdministratorUser = settings1.CurrentUser?.Roles?.Any(r => r.RoleId == 0) ?? false;
                    }

                    viewModel.IsGlobalAdministratorUser = IsGlobalAdministratorUser;
                    viewModel.Title = "Upgrade Required";
                    viewModel.Message = $"Your product key is either invalid or has expired. Please contact support. The Log API and Logging Service will continue to receive and save data, ensuring nothing is lost while you update your license.";

                    break;
                case 500:
                    viewModel.Title = "Internal Server Error";
                    viewModel.Message = string.IsNullOrWhiteSpace(message) ? "An unexpected error occurred." : message;
                    break;

                default:
                    viewModel.Title = "Error";
                    viewModel.Message = message ?? "An unknown error occurred.";
                    break;
            }

            // Need this towards new version of SASS where jquery can't be used.
            Response.StatusCode = statusCode > 0 ? statusCode : 400;
            // This header value turns off the legacy browser XSS filter for the error page.
            Response.Headers.Append("X-XSS-Protection", "0");
            Response.StatusCode = statusCode > 0 ? statusCode : 400;

            // useLayout defaults to true when omitted, so NoLayout is set only when it is
            // explicitly false.
            viewModel.NoLayout = !(useLayout ?? true);
            ViewBag.UseLayout = useLayout;

            return View(viewModel);
        }

        /// <summary>
        /// Fetches settings through the Web API, returning null when the collection is null.
        /// </summary>
        private async Task<Settings> GetSettingsAsync()
        {

            ApiCollection temp = default(ApiCollection);
            temp = await this._getDataService.GetDataInApiCollection($"api/settings");

            return temp?.ToObject<Settings>();

        }

        /// <summary>
        /// Generic call
        /// </summary>
        [AllowAnonymous]
        public ActionResult GlobalError(int statusCode)
        {
            // Renders the shared Index view without layout, and the caller sets the response
            // status before this.
            return View("Index", new ErrorViewModel() { NoLayout = true, StatusCode = statusCode });
        }

        public ActionResult GlobalError400()
        {
            // Each of these wrappers sets the HTTP status before rendering the shared error view,
            // so the status is not 200.
            Response.StatusCode = 400;
            return GlobalError(400);
        }

        public ActionResult GlobalError401()
        {
            Response.StatusCode = 401;
            return GlobalError(401);
        }

        public ActionResult GlobalError403()
        {
            Response.StatusCode = 403;
            return GlobalError(403);
        }

        public ActionResult GlobalError404()
        {
            Response.StatusCode = 404;
            return GlobalError(404);
        }

        public ActionResult GlobalError500()
        {
            Response.StatusCode = 500;
            return GlobalError(500);
        }
    }
}
