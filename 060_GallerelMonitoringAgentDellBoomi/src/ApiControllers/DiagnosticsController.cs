/*
 * Exposes one authorized GET endpoint. It asks IDiagnosticsService for the diagnostic files,
 * passing the ViewsHelper type, and returns the result as the data of a single collection item
 * wrapped in a 200 OK.
 */
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Helpers;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System;
using System.Threading.Tasks;
using System.Net.Http;

namespace Gallerel.MonitoringAgent.DellBoomi.App.ApiControllers
{
    [ApiController]
    [Authorize]
    public class DiagnosticsController : BaseController
    {
        private readonly IDiagnosticsService _diagnosticsService;

        /// <summary>
        /// Uses the base constructor that takes no IHttpContextAccessor. Settings and view
        /// rendering go to BaseController, and only the diagnostics service is kept here.
        /// </summary>
        public DiagnosticsController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService, IDiagnosticsService diagnosticsService, IHttpClientFactory httpClientFactory)
            : base(settingsService, viewRenderService, httpClientFactory)
        {
            _diagnosticsService = diagnosticsService;
        }

        /// <summary>
        /// GET method for DiagnosticsDownload
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/diagnosticsdownload")]
        [ProducesResponseType(typeof(ApiCollection), 200)]
        public async Task<IActionResult> DiagnosticsDownload()
        {

            try
            {
                // Whatever GetDiagnosticFile returns is placed in the item as it is. Unlike the
                // other controllers' responses, this collection carries no Version.
                var diagFiles = await _diagnosticsService.GetDiagnosticFile(typeof(ViewsHelper));

                var collection = new Collection()
                {
                    Items = new System.Collections.Generic.List<Item>()
                };
                var item = new Item();
                item.Data = diagFiles;
                collection.Items.Add(item);

                return Ok(new ApiCollection()
                {
                    Collection = collection
                });
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
