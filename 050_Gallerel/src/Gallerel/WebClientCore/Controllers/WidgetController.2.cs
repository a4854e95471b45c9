/*
 * Serves dashboard widgets for authenticated users. One action queries the API for the latest log
 * audits and returns them as JSON. The other actions return widget partial views by path and pass
 * no model data, except a fixed chart id for the response time chart.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Log;
using Gallerel.WebClientCore.Models.Widget;

namespace Gallerel.WebClientCore.Controllers
{
	/// <summary>
	/// Base controller for Widgets.
	/// </summary>
	[Authorize(Policy = "Authenticated")]
	public class WidgetController : Controller
	{
        private readonly ILogger<WidgetController> _logger;
        private readonly GetDataService _getDataService;

        public WidgetController(
            ILogger<WidgetController> logger,
            GetDataService getDataService)
        {
            _logger = logger;
            _getDataService = getDataService;
        }

        /// <summary>
        /// Get top X Logaudits by Level.
        /// </summary>
        /// <param name="top"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        [HttpGet]
		public async Task<IActionResult> GetTopXLogAuditsByLevel(int top, int level = -1)
		{
			// A level of -1, the default, means no level filter. For example, top=10 and level=2
			// request api/logaudits?top=10&level=2, while top=10 alone requests
			// api/logaudits?top=10.
			string url = $"api/logaudits?top={top}";
			if (level > -1)
			{
				url += $"&level={level}";
			}

            var result = await this._getDataService.GetDataInApiCollection(url);

            // The API JSON is converted to LogAudit objects and then serialized again by Json(),
            // so the client receives LogAudit in the shape produced by MVC's configured
            // serializer.
            List<LogAudit> list = result.ToObject<List<LogAudit>>();

			return Json(list);
		}

		/// <summary>
		/// Displays Last logaudits widget
		/// </summary>
		/// <returns></returns>
		public ActionResult LastAuditLogsWidget(int count = 100)
		{
			// The view is found by its explicit path under Widgets rather than by the action name.
			return PartialView("Widgets/LastAuditLogsWidget");
		}

		/// <summary>
		/// Displays LogAuditWidget
		/// </summary>
		/// <returns></returns>
		public ActionResult LogAuditCountWidget(int level = 3)
		{
			return PartialView("Widgets/LogAuditCountWidget");
		}

		/// <summary>
		/// Displays ResponseTimeChartWidget
		/// </summary>
		/// <returns></returns>
		public ActionResult ResponseTimeChartWidget()
		{
			// ChartId gives the view a fixed identifier for its chart element, taken from the
			// widget name.
			return PartialView("Widgets/ResponseTimeChartWidget", new WidgetGraphIdViewModel
																	   {
																		   ChartId = "ResponseTimeChartWidget"
																	   });
		}
	}
}
