/*
 * Exposes two local API endpoints. The first reads plain-text markdown from the request body and
 * returns HTML converted under the article security policy. The second returns a message type
 * model filled with default days-to-keep values from system parameters. Both rely on injected
 * services, and the controller keeps no state between requests.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Processes;
using Gallerel.WebClientCore.Services;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClientCore.Models.Config;
using Microsoft.Extensions.Logging;

namespace Gallerel.WebClientCore.ApiControllers
{
    [ApiController]
    public class RepositoryController : ControllerBase
    {
        #region Init
        private readonly ILogger<RepositoryController> _logger;
        private readonly RepositoryService _repositoryService;
        private readonly ArticleSecurityPolicyService _articleSecurityPolicy;

        public RepositoryController(ILogger<RepositoryController> logger, RepositoryService repositoryService, ArticleSecurityPolicyService articleSecurityPolicy)
        {
            _logger = logger;
            _repositoryService = repositoryService;
            _articleSecurityPolicy = articleSecurityPolicy;
        }
        #endregion

        /// <summary>
        /// Converts a markdown string read from the request body to HTML and returns it as content with content-type text/html.
        /// </summary>
        /// <param name="keepContextMacros">Whether context macros are kept in the output</param>
        [HttpPost]
        [Route("localApi/Repository/MarkdownPreview")]
        [Consumes("text/plain")]
        [Produces("text/html")]
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult> MarkdownPreviewAsync([FromQuery] bool keepContextMacros = false)
        {
            // The body is always decoded as UTF-8, whatever charset the request declares. The
            // reader is disposed when the method exits, on both the success and error paths.
            using var reader = new StreamReader(Request.Body, System.Text.Encoding.UTF8);

            try
            {
                var markdown = await reader.ReadToEndAsync();
                // Null path base or host values become empty strings, so the converter always
                // receives non-null arguments.
                var pathBase = Request.PathBase.Value ?? "";
                var host = Request.Host.Value ?? "";
                // The policy is fetched on every call rather than held by the controller.
                var policy = await _articleSecurityPolicy.GetAsync();
                // keepContextMacros is false when the query string omits it.
                var result = MarkdownConverter.Convert(markdown, false, pathBase, host, documentMacroContext: null,
                    securityPolicy: policy, keepUnresolvedContextMacros: keepContextMacros);
                return Content(result, "text/html");
            }
            catch (Exception ex)
            {

                // Any failure while reading, fetching the policy or converting becomes a 500 whose
                // body is the full exception text.
                return StatusCode(StatusCodes.Status500InternalServerError, ex.ToString());
            }
           
        }

        /// <summary>
        /// Returns a MessageTypeDto with default days-to-keep values taken from the system parameters.
        /// </summary>
        [HttpGet]
        [Route("localApi/Repository/MessageTypeDefaultModel")]
        [GallerelActivePart(IntegrationManagerLight.MessageTypes)]
        [Authorize(Policy = "Repository_AC:Repository_MessageTypes")]
        public async Task<ActionResult> MessageTypeDefaultModel()
        {
            // There is no local catch here, so exceptions propagate to the pipeline.
            MessageTypeDto model = await _repositoryService.GetDaysToKeepDefaultValuesFromSystemParameters();
            return Ok(model);
        }
    }
}
