/*
 * An MVC controller that serves the signed-in home page, the about page, an error redirect,
 * sign-out and a page of dashboard plugin HTML. Index and DashboardPluginContent both ask the
 * branding service whether the plugin feature is on, then load plugin settings through
 * GetDashboardPluginSettings, which falls back to a default settings object on any failure. Index
 * only sets ViewBag flags for showing an iframe and allowing scripts. DashboardPluginContent turns
 * the same settings into a Content-Security-Policy header and joins .html files from the Plugins
 * folder under the content root into its view model. Logout ends the cookie session, then finds
 * the identity provider's end-session endpoint from its discovery document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;

using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Services;

using Gallerel.WebClientCore.Controllers;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.SettingsModels;

namespace Gallerel.WebClientCore.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, including Error, Logout and LoggedOut, which
    /// declare no policy of their own.
    /// </summary>
    [Authorize]
    public class HomeController : Controller
    {
        private readonly Microsoft.Extensions.Logging.ILogger<HomeController> _logger;
        private readonly IWebHostEnvironment _webHostEnvironment;
        /// <summary>
        /// Used only by GetDashboardPluginSettings to fetch the plugin system parameter from the
        /// API.
        /// </summary>
        private readonly Libraries.Authorization.Services.GetDataService _getDataService;

        public HomeController(Microsoft.Extensions.Logging.ILogger<HomeController> logger, IWebHostEnvironment webHostEnvironment, Libraries.Authorization.Services.GetDataService getDataService)
        {
            _logger = logger;
            _webHostEnvironment = webHostEnvironment;
            _getDataService = getDataService;
        }

        /// <summary>
        /// Order int.MinValue gives this filter the lowest order, so it runs before other action
        /// filters at the same scope.
        /// </summary>
        [ViewBagActionFilter(Order = int.MinValue)]
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult> Index(
            [FromServices] ScopedSettings scopedSettings,
            [FromServices] BrandingService brandingService)
        {
            // These defaults make the view see false whenever plugins are off or no plugin page
            // exists.
            ViewBag.DashboardIFrame = false;
            ViewBag.AllowScripts = false;

            var pluginsEnabled = await brandingService.IsDashboardPluginsEnabled();
            if (pluginsEnabled)
            {
                var pluginsFolder = Path.Combine(_webHostEnvironment.ContentRootPath, "Plugins");
                _logger.LogDebug("Checking Dashboard Plugins folder (Home): '{PluginsFolder}'", pluginsFolder);
                // GetFiles without a SearchOption looks only at the top level, so .html files kept
                // only under Plugins/MonitorViews do not turn the iframe on.
                ViewBag.DashboardIFrame = Directory.Exists(pluginsFolder) && Directory.GetFiles(pluginsFolder, "*.html").Any();

                if (ViewBag.DashboardIFrame == true)
                {
                    // Settings are fetched only when the iframe will render; a fetch or parse
                    // failure still yields default settings.
                    var settings = await GetDashboardPluginSettings();
                    ViewBag.AllowScripts = settings.AllowScripts;
                }
            }

            return View();
        }

        [ViewBagActionFilter(Order = int.MinValue)]
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult> About([FromServices] BrandingService brandingService)
        {
            var licenseType = await brandingService.LicenseType();
            ViewBag.ProductLicense = licenseType;
            // ActiveParts is read from the ViewBag, not set by this action, so a value must
            // already be there when the action runs.
            GallerelFeaturesHelper features = (GallerelFeaturesHelper)ViewBag.ActiveParts;
            List<string> list = [];

            // The individual features are checked only when IsEnabled reports
            // GallerelFeatures.None as enabled; otherwise the parts text stays empty.
            if (features.IsEnabled(GallerelFeatures.None))
            {
                if (features.IsEnabled(GallerelFeatures.Log))
                {
                    list.Add("Log");
                }

                if (features.IsEnabled(GallerelFeatures.Monitor))
                {
                    list.Add("Monitor");
                }

                if (features.IsEnabled(GallerelFeatures.Repository))
                {
                    list.Add("Repository");
                }

                if (features.IsEnabled(GallerelFeatures.BPM))
                {
                    list.Add("BPM");
                }

                if (features.IsEnabled(GallerelFeatures.Mapify))
                {
                    list.Add("Mapify");
                }

                if (features.IsEnabled(GallerelFeatures.DashboardPlugins))
                {
                    list.Add("DashboardPlugins");
                }
            }

            // With Log and BPM enabled this gives "Log | BPM"; an empty list gives an empty
            // string.
            ViewBag.ActivePartsText = string.Join(" | ", [.. list]);

            return View();
        }

        /// <summary>
        /// Joins with the same separator as the about text, e.g. ("", "Log") gives "Log" and
        /// ("Log", "BPM") gives "Log | BPM".
        /// </summary>
        private static string AddLightText(string lightText, string myText)
        {
            return lightText.Length == 0 ? myText : lightText + " | " + myText;
        }

        [ResponseCache(Location = ResponseCacheLocation.None, Duration = 0, NoStore = true)]
        public IActionResult Error()
        {
            // The feature is null when this action is reached other than through the exception
            // handler, so the ?. operators below keep the logging and message building
            // null-tolerant.
            var exceptionHandlerPathFeature = HttpContext.Features.Get<IExceptionHandlerFeature>();

            Microsoft.Extensions.Logging.ILogger logger = Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(HomeController));
            logger.LogError(exceptionHandlerPathFeature?.Error, "An error occurred");

            // The route values become the query string of the Error controller's Index URL, so the
            // message is cut to 512 characters by TrimForQuery and HTML-encoded before it goes
            // into the URL.
            return RedirectToAction("Index", "Error", new
            {
                NoNavigate = false
                 ,
                NoSidebar = true              ,
                NoFooter = false                  ,
                StatusCode = 500
                 ,
                ErrorMessage = WebUtility.HtmlEncode(QueryStringHelper.TrimForQuery(exceptionHandlerPathFeature?.Error?.Message, 512))     ,
                Title = "Internal Server Error"                                   ,
                SubTitle = WebUtility.HtmlEncode("An error occurred, please investigate the diagnostics files for more information")  ,
                Stacktrace = false
            });
        }

        [HttpGet]
        public async Task<IActionResult> Logout([FromServices] IOptionsSnapshot<ServicesSettingsModel> ServicesSettingsModelSnapshot)
        {
            // A missing snapshot, settings object or endpoint all yield null here, which the next
            // check turns into an exception.
            var wellKnownDocument = ServicesSettingsModelSnapshot?.Value?.IdentityProviderDiscoveryEndpoint;

            // Throws ArgumentNullException for null and ArgumentException for empty or whitespace,
            // before any sign-out happens.
            ArgumentException.ThrowIfNullOrWhiteSpace(wellKnownDocument);

            // The local cookie is cleared before the network call to the provider, so the user is
            // signed out here even if discovery then fails.
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

            // The discovery document is fetched and parsed on every logout; nothing here caches
            // it.
            OpenIdConnectConfiguration configuration = await OpenIdConnectConfigurationRetriever.GetAsync(wellKnownDocument, new HttpDocumentRetriever { RequireHttps = false }, System.Threading.CancellationToken.None); ;
            var returnUrl = configuration.EndSessionEndpoint;

            AuthenticationProperties properties = new AuthenticationProperties
            {
                RedirectUri = returnUrl
            };

            // Signing out of both schemes lets the OpenID Connect handler send the browser to the
            // provider, carrying the RedirectUri from these properties.
            var result = SignOut(properties, OpenIdConnectDefaults.AuthenticationScheme, CookieAuthenticationDefaults.AuthenticationScheme);
            return result;
        }

        /// <summary>
        /// Only the presence and length of each token are logged, while claim types and values are
        /// written in full.
        /// </summary>
        public async Task LogIdentityInformation()
        {
            var idToken = await HttpContext.GetTokenAsync("id_token");
            var accessToken = await HttpContext.GetTokenAsync("access_token");
            var refreshToken = await HttpContext.GetTokenAsync("refresh_token");

            System.Text.StringBuilder Sb = new StringBuilder();

            foreach (var claim in User.Claims)
            {
                Sb.AppendLine($"Claim type: {claim.Type} - Claim value: {claim.Value}");
            }

            _logger.LogInformation("Identity token & user claims: " + $"\n{DescribeToken(idToken)} \n{Sb}");
            _logger.LogInformation("Access token: \n" + DescribeToken(accessToken));
            _logger.LogInformation("Refresh token: \n" + DescribeToken(refreshToken));
        }

        /// <summary>
        /// Returns "(none)" for null or empty, otherwise e.g. "(present, 1200 characters)".
        /// </summary>
        private static string DescribeToken(string token)
        {
            return string.IsNullOrEmpty(token) ? "(none)" : $"(present, {token.Length} characters)";
        }

        public IActionResult LoggedOut()
        {
            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// The explicit route exposes this action at Home/PluginContent instead of the default
        /// action-name URL.
        /// </summary>
        [Authorize(Policy = "Authenticated")]
        [PluginViewBagActionFilter(Order = int.MinValue)]
        [Route("Home/PluginContent")]
        public async Task<IActionResult> DashboardPluginContent(int? monitorViewId, [FromServices] BrandingService brandingService)
        {
            var pluginsEnabled = await brandingService.IsDashboardPluginsEnabled();
            if (!pluginsEnabled)
            {
                _logger.LogWarning("Dashboard Plugins feature is not enabled in the product key");
                // Forbid asks the authentication handler for a forbidden response rather than
                // returning an empty page.
                return Forbid();
            }

            var settings = await GetDashboardPluginSettings();
            ViewBag.AllowScripts = settings.AllowScripts;

            var connectDir = settings.AllowExternalCalls ? "connect-src *" : "connect-src 'self'";

            // Scripts default to 'none', so script-src blocks all scripts unless AllowScripts is
            // set.
            var scriptDir = "'none'";
            var unsafeOptions = string.Empty;

            if (settings.AllowScripts)
            {
                scriptDir = settings.AllowExternalScripts ? "*" : "'self'";
                // Inline and eval are only considered when scripts are allowed at all.
                unsafeOptions = settings.AllowInlineScripts ? "'unsafe-inline' 'unsafe-eval'" : string.Empty;
            }

            // Trim drops the trailing space when unsafeOptions is empty, giving "script-src
            // 'none'"; with scripts, same-origin and inline allowed it gives "script-src 'self'
            // 'unsafe-inline' 'unsafe-eval'".
            var scriptSrc = ("script-src " + scriptDir + " " + unsafeOptions).Trim();

            // data: URIs are always allowed for images and fonts, and style-src always permits
            // inline styles, whatever AllowExternalContent says.
            var imgDir = settings.AllowExternalContent ? "img-src * data:" : "img-src 'self' data:";
            var fontDir = settings.AllowExternalContent ? "font-src * data:" : "font-src 'self' data:";
            var styleDir = settings.AllowExternalContent ? "style-src * 'unsafe-inline'" : "style-src 'self' 'unsafe-inline'";

            // frame-ancestors 'self' lets only same-origin pages frame this response.
            Response.Headers.Append(
                "Content-Security-Policy",
                $"default-src 'self'; {scriptSrc}; {styleDir}; {imgDir}; {fontDir}; {connectDir}; " +
                "frame-ancestors 'self'; object-src 'none';");
            Response.Headers.Append("Referrer-Policy", "same-origin");

            var pluginsFolder = Path.Combine(_webHostEnvironment.ContentRootPath, "Plugins");

            var search = "*";

            // With monitorViewId 7 the lookup is Plugins/MonitorViews/7.html; without an id, every
            // top-level .html file in Plugins is joined.
            if (monitorViewId.HasValue)
            {
                pluginsFolder = Path.Combine(pluginsFolder, "MonitorViews");
                search = $"{monitorViewId.Value}";
            }

            StringBuilder stringBuilder = new StringBuilder();

            if (Directory.Exists(pluginsFolder))
            {
                var files = new List<string>();
                try
                {
                    // GetFiles gives no guaranteed order, so the order of joined plugin files may
                    // vary.
                    files = [.. Directory.GetFiles(pluginsFolder, search + ".html")];

                    foreach (var file in files)
                    {
                        stringBuilder.Append(System.IO.File.ReadAllText(file));
                    }
                }
                catch (Exception ex)
                {
                    // Read errors are logged and not rethrown; files appended before the failure
                    // are still rendered.
                    _logger.LogError(ex, "Could not read Dashboard plugin content");
                }
            }

            // The joined HTML string is passed as the view's model.
            return View("PluginContent", stringBuilder.ToString());
        }

        /// <summary>
        /// Falls back to a new default settings object when the API returns null or when fetching
        /// or converting throws.
        /// </summary>
        private async Task<Gallerel.Libraries.Model.Config.SystemParameters.DashboardPluginSettings> GetDashboardPluginSettings()
        {
            try
            {
                var systemParameters = await _getDataService.GetDataInApiCollection(url: "api/systemParameters/DashboardPluginSettings");
                if (systemParameters is not null)
                {
                    return systemParameters.ToObject<Gallerel.Libraries.Model.Config.SystemParameters.DashboardPluginSettings>();
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not parse DashboardPluginSettings system parameter, using defaults");
            }
            return new Gallerel.Libraries.Model.Config.SystemParameters.DashboardPluginSettings();
        }
    }
}
