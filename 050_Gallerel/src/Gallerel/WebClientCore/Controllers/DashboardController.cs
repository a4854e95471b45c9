/*
 * Renders the dashboard and sets ViewBag.DashboardIFrame for the view. The flag is true only when
 * the product key enables dashboard plugins and the web root's Plugins folder holds an .html file.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Services;

namespace Gallerel.WebClientCore.Controllers;

[ViewBagActionFilter(Order = int.MinValue)]
[Authorize]
public class DashboardController(
    ILogger<DashboardController> logger,
    IWebHostEnvironment webHostEnvironment) : Controller
{
    private readonly ILogger<DashboardController> _logger = logger;
    private readonly IWebHostEnvironment _webHostEnvironment = webHostEnvironment;

    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult> Index([FromServices] BrandingService brandingService)
    {
        // Set before the early return so the view always finds the flag defined.
        ViewBag.DashboardIFrame = false;

        // Check product key feature status
        bool isFeatureEnabled = await brandingService.IsDashboardPluginsEnabled();

        if (!isFeatureEnabled)
        {
            _logger.LogDebug("Dashboard Plugins feature is not enabled in the product key");
            return View();
        }

        var htmlFilesPath = Path.Combine(_webHostEnvironment.WebRootPath, "Plugins");

        var message = $"Checking Dashboard Plugins folder: '{htmlFilesPath}'";
        _logger.LogDebug(message);

        // Exists is checked first because GetFiles throws on a missing directory. Only top-level
        // files count: Plugins/a.html sets the flag, but Plugins/sub/a.html alone does not.
        ViewBag.DashboardIFrame = Directory.Exists(htmlFilesPath) && Directory.GetFiles(htmlFilesPath, "*.html").Any();

        return View();
    }
}
