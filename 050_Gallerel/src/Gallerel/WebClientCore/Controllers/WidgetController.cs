/*
 * Serves dashboard widgets: two actions return widget partial views, and GetTopXLogAuditsByLevel
 * returns the latest audit log entries as JSON, from an API query built with an optional level
 * filter. Exceptions from the data service are not caught in this class, so they reach the caller
 * of the action.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.ExtensionMethods;

namespace Gallerel.WebClientCore.Controllers;

[Authorize(Policy = "Authenticated")]
public class WidgetController : Controller
{
    private readonly ILogger<WidgetController> _logger;
    private readonly GetDataService _getDataService;

    /// <summary>
    /// Initializes a new instance of the <see cref="WidgetController"/> class.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="getDataService"></param>
    public WidgetController(
        ILogger<WidgetController> logger,
        GetDataService getDataService)
    {
        _logger = logger;
        _getDataService = getDataService;
    }

    /// <summary>
    /// Gets the top x log audits by level.
    /// </summary>
    /// <param name="top">The top.</param>
    /// <param name="level">The level.</param>
    /// <returns></returns>
    [HttpGet]
    public async Task<IActionResult> GetTopXLogAuditsByLevel(int top, int level = -1)
    {
        var apiQuery = $"api/logaudits?top={top}";

        // The default of -1, or any negative level, leaves the filter off so all levels come back;
        // for example top=10 and level=3 give api/logaudits?top=10&level=3.
        if (level > -1)
        {
            apiQuery += $"&level={level}";
        }

        List<LogAudit> data;

        var responseObjectData = await _getDataService.GetDataInApiCollection(apiQuery);

        data = responseObjectData.ToObject<List<LogAudit>>();

        return Json(data);
    }

    public ActionResult LastAuditLogsWidget(int count = 100)
    {
        return PartialView("Widgets/LastAuditLogsWidget");
    }

    public ActionResult LogAuditCountWidget(int level = 3)
    {
        return PartialView("Widgets/LogAuditCountWidget");
    }
}
