/*
 * Serves one custom value as HTML. It fetches the value from the web API through GetDataService,
 * converts the result to a CustomValue and renders its Value text from Markdown. The request's
 * path base and host are passed to the converter, with an empty string used when either is null.
 * Any failure along the way is logged with the request URI and answered with a 500 and a plain
 * message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Processes;

using System.Net;

namespace Gallerel.WebClientCore.ApiControllers;

[ApiController]
[Authorize(Policy = "Authenticated")]

public class CustomValuesController(ILogger<CustomValuesController> logger, GetDataService getDataService) : ControllerBase
{
    private readonly ILogger<CustomValuesController> _logger = logger;

    private readonly GetDataService _getDataService = getDataService;

    /// <summary>
    /// Render Markdown content for the custom values with the specified id.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [HttpGet("localApi/CustomValues/{id:int}/RenderMarkdown")]
    [Produces("text/html")]
    public async Task<IActionResult> RenderMarkdown(int id)
    {
        try
        {
            // Get the custom value.
            var collection = await _getDataService.GetDataInApiCollection($"api/CustomValues/{id}");

            // If the conversion yields null, the dereference below throws, and the catch turns
            // that into a 500.
            var customValue = collection.ToObject<CustomValue>();

            // Get the markdown content for the custom value.
            var html = MarkdownConverter.Convert(customValue!.Value, false, Request.PathBase.Value??"", Request.Host.Value??"");
            return Content(html, "text/html");

        }
        catch (Exception ex)
        {
            // The same text goes both to the log entry and to the response body.
            string errorMessage = $"Failed to Render markdown for the custom values with id: {id}.";

            _logger.LogError(ex, $"Uri: '{{ActiveDirectoryGroups_List_RequestUri}}', {{ActiveDirectoryGroups_List_ErrorMessage}}", HttpContext.GetRequestUriString(), errorMessage);

            return StatusCode((int)HttpStatusCode.InternalServerError, errorMessage);
        }
    }
}
