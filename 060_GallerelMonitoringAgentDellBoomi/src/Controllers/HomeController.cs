/*
 * Sends requests for the home page on to the Swagger UI index, and renders the shared error view
 * with an identifier for the failing request.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.MonitoringAgent.DellBoomi.App.Models;
using System.Diagnostics;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Controllers
{
    public class HomeController : Controller
    {
        private readonly ILogger<HomeController> _logger;

        public HomeController(ILogger<HomeController> logger)
        {
            _logger = logger;
        }

        public IActionResult Index()
        {
            return RedirectToAction("index", controllerName: "swagger");
        }

        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            // The current diagnostic activity id is preferred; when no activity is running, the
            // per-request trace identifier is used instead.
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
    }
}
