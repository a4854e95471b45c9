/*
 * Exposes two authenticated local endpoints that sit outside the api/ proxy. One reads a
 * plain-text request body as UTF-8, turns it into HTML with MarkdownConverter and returns it. The
 * other returns the model from RepositoryService's days-to-keep default lookup as JSON with status
 * 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Services;
using System;
using System.IO;
using Gallerel.WebClientCore.Processes;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.ApiControllers
{
    [ApiController]
    public class RepositoryController : ControllerBase
    {
        private readonly ILogger<RepositoryController> _logger;
        private readonly RepositoryService _repositoryService;

        public RepositoryController(ILogger<RepositoryController> logger,
            RepositoryService repositoryService)
        {
            _logger = logger;
            _repositoryService = repositoryService;
        }

        // ============================================================
        // Markdown preview (local rendering helper)
        // ============================================================

        [HttpPost("localApi/Repository/MarkdownPreview")]
        [Consumes("text/plain")]
        [Produces("text/html")]
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult> MarkdownPreviewAsync()
        {
            // The body is read as UTF-8 whatever charset the client declares.
            using var reader = new StreamReader(Request.Body, System.Text.Encoding.UTF8);

            try
            {
                var md = await reader.ReadToEndAsync();
                // Anti-forgery token handling is off for the preview. PathBase and Host fall back
                // to empty strings when the request has none, so the converter always gets
                // non-null strings.
                var html = MarkdownConverter.Convert(md, requiresAntiForgeryToken: false, 
                    Request.PathBase.Value ?? "", Request.Host.Value ?? "");
                return Content(html, "text/html");
            }
            catch (Exception ex) 
            {
                // Any failure while reading or converting ends here as status 500, with the
                // exception's full text as the body.
                return StatusCode(500, ex.ToString());
            }
        }

        // ============================================================
        // MessageType default model (not routed through RouteController)
        // ============================================================

        [HttpGet("localApi/Repository/MessageTypeDefaultModel")]
        [GallerelActivePart(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.Repository_MessageTypes)]
        [Authorize(Policy = "Repository_AC:Repository_MessageTypes")]
        public async Task<ActionResult> MessageTypeDefaultModel()
        {
            // The service result goes back unchanged; nothing from the request is used.
            var model = await _repositoryService.GetDaysToKeepDefaultValuesFromSystemParameters();
            return Ok(model);
        }
    }
}
