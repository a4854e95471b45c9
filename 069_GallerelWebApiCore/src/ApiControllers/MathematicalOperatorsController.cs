/*
 * Serves an authenticated GET endpoint that returns every mathematical operator as an
 * ApiCollection. The injected manager supplies the list, and a helper wraps it, with pagination
 * data, into the response body. On any exception the action builds an error ApiCollection, logs it
 * with the request URI and answers with status 500.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Controller for operations on Gallerel mathematical operators.
/// </summary>
[ApiController]
[Route("api/MathematicalOperators")]
public class MathematicalOperatorsController : ControllerBase
{
    private readonly ILogger<MathematicalOperatorsController> _logger;
    /// <summary>
    /// Supplies the operator list; the action makes no other call on it.
    /// </summary>
    private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;

    /// <param name="logger">DI injected ILogger.</param>
    public MathematicalOperatorsController(ILogger<MathematicalOperatorsController> logger, MathematicalOperatorsManager mathematicalOperatorsManager)
    {
        _logger = logger;
        _mathematicalOperatorsManager = mathematicalOperatorsManager;
    }

    /// <summary>
    /// Returns the list of mathematical operators.
    /// </summary>
    [Route("")]
    [ProducesResponseType(200, Type = typeof(MathematicalOperator))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> List()
    {
        // Any exception from the manager or the helpers is caught below, so the client gets an
        // error collection with status 500 and the exception does not propagate.
        try
        {
            var list = _mathematicalOperatorsManager.GetAll();

            // The whole list goes into one collection, so the first Pagination value is the list's
            // Count and the other two are -1.
            ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection<MathematicalOperator>(HttpContext, list, new Pagination(list.Count, -1, -1), null);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Mathematical operators", ex);

            // Logs with structured placeholders, pairing the request URI with the message taken
            // from the error collection built above.
            _logger.LogError(ex,
              "Uri: '{LogicalOperators_List_RequestUri}', {LogicalOperators_List_ErrorMessage}",
              HttpContext.GetRequestUriString(),
              apiCollection.GetErrorMessageForLog());

            // Sends the collection that was logged as the response body.
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

}
