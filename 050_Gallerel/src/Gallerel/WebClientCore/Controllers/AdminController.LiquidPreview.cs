/*
 * Renders an administrator's preview of a DotLiquid stylesheet applied to a sample message. The
 * posted list carries the template first and the message second. The message is cleaned into a
 * ContentResult and probed for its likely format. A temporary stylesheet built from the request
 * flags is then handed to StylesheetMessageTransformationHelper.TransformMessage together with
 * that ContentResult, whose Content is what the StylesheetContent view finally shows.
 * Transformation exceptions return the 500TransformMessage partial, and any other exception falls
 * through to a generic 500 partial.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore;
using Gallerel.WebClientCore;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Processes;

namespace Gallerel.WebClientCore.Controllers;

/// <summary>
///     Handles the Admin area actions.
/// </summary>
public partial class AdminController : Controller
{
    /// <summary>
    ///     Handles partial view to show in Stylesheet Preview Modal dialog in Stylesheet view.
    /// </summary>
    /// <param name="values"></param>
    /// <param name="useDefaultPartialView"></param>
    /// <param name="renderAsHTML"></param>
    /// <param name="contentIsJson"></param>
    /// <returns></returns>
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public async Task<ActionResult> StylesheetPreviewLiquidAsync([FromBody] List<string> values, bool useDefaultPartialView = true, bool renderAsHTML = true, bool contentIsJson = true)
    {
        try
        {
            // Fewer than two entries, or a null list, throws here and is handled by the outer
            // catch as a generic error.
            var template = values[0];
            var transformedMessage = values[1];
            var resultMessage = new ContentResult
            {
                Content = "",
                ContentType = "text/html"
            };

            // A null message skips transformation entirely, so the view receives the empty content
            // set above.
            if (transformedMessage != null)
            {
                // BOM and null characters are stripped only from the displayed content; the stream
                // below is built from the raw message.
                resultMessage.Content = Strings.RemoveBom(transformedMessage).Replace("\0", "");

                var stream = new MemoryStream(Encoding.UTF8.GetBytes(transformedMessage));

                var contentType = MessageActions.GetContentType(stream, out _, out _);

                var isProbably = StylesheetMessageTransformationHelper.GetIsProbably(stream);

                try
                {
                    var tempStylesheet = new Stylesheet
                    {
                        Template = template,
                        TemplateType = StylesheetTemplateType.DotLiquid,
                        ContentIsJson = contentIsJson,
                        RenderAsHTML = renderAsHTML
                    };

                    // The same string serves as both the cache key and the API path queried on a
                    // cache miss.
                    var key = "api/systemParameters/StylesheetScriptsEnabled";

                    // The flag is cached for fifteen minutes, so a changed system parameter can
                    // take that long to affect previews.
                    var stylesheetScriptsEnabledValue = await _cache.GetOrAddAsync(key, async () =>
                    {
                        var items = await _getDataService.GetDataInApiCollection(key);

                        return items.ToBolean();
                    }, TimeSpan.FromMinutes(15));

                    StylesheetMessageTransformationHelper.TransformMessage(tempStylesheet, resultMessage, stylesheetScriptsEnabledValue, isProbably);
                }
                catch (TransformMessageStylesheetException ex)
                {
                    // Stylesheet errors also carry a line and position, which the error partial
                    // can point to within the template.
                    ViewBag.Message = ex.Message;

                    ViewBag.StatusCode = (int)HttpStatusCode.InternalServerError;

                    // The error partial gets a stylesheet holding only the template, not the flags
                    // used for the attempted transform.
                    ViewBag.Stylesheet = new Stylesheet
                    {
                        Template = template
                    };

                    ViewBag.Body = resultMessage.Content;

                    ViewBag.LineNumber = ex.LineNumber;

                    ViewBag.LinePosition = ex.LinePosition;

                    ViewBag.HideDashboardButton = true;

                    // The response status is set to 500 so the client sees a failure even though a
                    // rendered partial is returned.
                    Response.StatusCode = 500;

                    return PartialView("Error/500TransformMessage", ex);
                }
                catch (TransformMessageBodyException ex)
                {
                    // Body errors record the same location details as stylesheet errors, with the
                    // cleaned message as the body.
                    ViewBag.Message = ex.Message;
                    ViewBag.StatusCode = (int)HttpStatusCode.InternalServerError;

                    ViewBag.Stylesheet = new Stylesheet
                    {
                        Template = template
                    };

                    ViewBag.Body = resultMessage.Content;

                    ViewBag.LineNumber = ex.LineNumber;

                    ViewBag.LinePosition = ex.LinePosition;

                    ViewBag.HideDashboardButton = true;

                    Response.StatusCode = 500;

                    return PartialView("Error/500TransformMessage", ex);
                }
                catch (TransformMessageException ex)
                {
                    // This branch records no line number or position, so those ViewBag entries
                    // stay unset for the partial.
                    ViewBag.Message = ex.Message;
                    ViewBag.StatusCode = (int)HttpStatusCode.InternalServerError;

                    ViewBag.Stylesheet = new Stylesheet
                    {
                        Template = template
                    };

                    ViewBag.Body = resultMessage.Content;

                    ViewBag.HideDashboardButton = true;

                    Response.StatusCode = 500;

                    return PartialView("Error/500TransformMessage", ex);
                }
            }

            // renderAsHTML is passed to the view, which decides how the content is displayed.
            return View("StylesheetContent", new StylesheetContentModel(renderAsHTML, resultMessage.Content));
        }
        catch (Exception ex)
        {
            // With useDefaultPartialView set to false, the caller gets a modal-specific error
            // partial with no exception details.
            if (!useDefaultPartialView)
            {
                return PartialView("Error/500StylesheetPreviewModal");
            }

            ViewBag.StatusCode = (int)HttpStatusCode.InternalServerError;
            Response.StatusCode = 500;
            ViewBag.Title = $"Error preparing message";
            ViewBag.UseLayout = true;

            // The generic error view model is built from the exception with a fixed title and an
            // empty list.
            var errorViewModelResult = ErrorHelper.CreateError500ViewModelFromException(ex, true, $"Error preparing message", new List<string>());

            return PartialView("Error/500", errorViewModelResult);
        }
    }
}
