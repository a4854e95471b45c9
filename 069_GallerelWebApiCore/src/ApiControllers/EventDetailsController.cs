/*
 * Exposes one administrator-only HTTP GET that looks up an Event Detail by its name through
 * EventDetailManager. The name comes from the last URL segment and is passed to the manager
 * unchanged. The result is wrapped by ApiCollectionHelper into an ApiCollection envelope: 200 with
 * the item, 404 when the manager returns null, and 500 with a logged error when anything inside
 * the try block throws.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.Extensions;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Event Details API controller.
/// </summary>
[ApiController]
[Route("api/EventDetails")]
public class EventDetailsController : ControllerBase
{
    /// <summary>
    /// Holds the same segment that follows "api/" in the class route template.
    /// </summary>
    internal static string RoutePrefix = "EventDetails";

    private readonly ILogger<EventDetailsController> _logger;
    private readonly Libraries.Core.EventDetailManager _eventDetailManager;

    public EventDetailsController(ILogger<EventDetailsController> logger,
        Libraries.Core.EventDetailManager eventDetailManager)
    {
        _logger = logger;
        _eventDetailManager = eventDetailManager;
    }

    /// <summary>
    /// Gets Event Detail by name.
    /// </summary>
    /// <param name="name">Name of the event detail.</param>
    /// <returns><see cref="HttpResponseMessage"/>.</returns>
    [HttpGet]
    [Authorize(Policy = "Administrator")]
    [Route("GetByName/{name}")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<Libraries.Model.Config.EventDetail>))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> GetByName(string name)
    {
        try
        {
            // The name is the raw route value and is neither trimmed nor validated here, so
            // matching rules such as case sensitivity are left to the manager.
            var eventDetail = this._eventDetailManager.GetByName(name);

            if (eventDetail == null)
            {
                // The 404 message echoes the requested name back, and no exception is attached.
                var errorNotFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided Event Detail name '{name}' does not match with any of the existing Event Details.", null);

                return NotFound(errorNotFound);
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, eventDetail, null, null);

            // A successful lookup answers with 200 OK, as in the other lookups.
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            // Unlike the 404 message, this one omits the name; the caught exception is stored in
            // the envelope instead.
            var error = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Event Detail", exception);

            // The exception object also goes to the logger, with placeholders named for this
            // action and filled with the request URI and the envelope's log message.
            _logger.LogError(exception, "Uri: '{EventDetails_GetByName_RequestUri}', {EventDetails_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, error);
        }
    }
}
