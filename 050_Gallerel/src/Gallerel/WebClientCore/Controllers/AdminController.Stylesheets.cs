/*
 * Admin-only actions for stylesheets. The POST preview takes a two-item list holding an XSLT
 * template and sample content. It strips the BOM and NUL characters from the content, works out
 * what kind of content it is, and reads a cached flag that says whether scripts may run. It then
 * transforms the content and renders the result, or renders an error partial with status 500. The
 * remaining actions return the pages for the stylesheet list, the add/edit form and tags.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers
{
    using Helpers = Helpers;
    using Http = Microsoft.AspNetCore.Http;
    using Models = WebClientCore.Models;
    using LazyCache;
    using Gallerel.Libraries.Authorization.Services;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

    using Gallerel.Libraries.Common.Generic;
    using System.IO;
    using Gallerel.Libraries.AspNetCore.Helpers;

    public partial class AdminController : Microsoft.AspNetCore.Mvc.Controller
    {
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> StylesheetPreviewXsltAsync([FromBody] List<string> values, bool renderAsHTML = true)
        {
            string key;
            try
            {
                // A list with fewer than two items throws here, and the outer catch turns that
                // into the generic 500 partial.
                string template = values[0];
                string content = values[1];

                var cr = new ContentResult();
                cr.Content = "";
                cr.ContentType = "text/html";

                // With null content no transform runs, and the view gets an empty string.
                if (content != null)
                {
                    cr.Content = Gallerel.Libraries.Common.Generic.Strings.RemoveBom(content);

                    // Replace NULL characters - When Transforming with XSLT null characters causes issues!
                    cr.Content = cr.Content.Replace("\0", "");

                    // Content detection works on the UTF-8 bytes of the content as it was
                    // received.
                    var memStream = new MemoryStream(global::System.Text.Encoding.UTF8.GetBytes(content));
                    var contentType = Gallerel.WebClientCore.Processes.MessageActions.GetContentType(memStream, out var isProtobuf, out var probablyIsXmlSchemaRepresentation);
                    var isProbably = StylesheetMessageTransformationHelper.GetIsProbably(memStream);

                    try
                    {
                        // The content is always treated as non-JSON, and the template as XSLT.
                        var tempStylesheet = new Gallerel.Libraries.Model.Config.Stylesheet() { Template = template, TemplateType = Gallerel.Libraries.Model.Config.StylesheetTemplateType.XSLT, ContentIsJson = false };

                        // Check if scripts are enabled
                        key = "api/systemParameters/StylesheetScriptsEnabled";

                        // The key serves both as the cache key and as the API path that is queried
                        // on a miss, so the scripts setting is re-read from the API at most every
                        // 15 minutes.
                        var allowScripts = await _cache.GetOrAddAsync(key, async () =>
                        {
                            ApiCollection systemParametersApiCollection = null;

                            systemParametersApiCollection = await _getDataService.GetDataInApiCollection(key);

                            return systemParametersApiCollection.ToBolean();

                        }, new TimeSpan(0, 15, 0));

                        // The transform receives cr, whose Content then serves as the output that
                        // the line-break step and the view read.
                        StylesheetMessageTransformationHelper.TransformMessage(tempStylesheet, cr, allowScripts, isProbably);
                    }
                    catch (TransformMessageStylesheetException tex)
                    {
                        // XSLT didn't compile - Return view with errors
                        ViewBag.StatusCode = Http.StatusCodes.Status500InternalServerError;
                        // Only the template is set on this stylesheet, which is all the error view
                        // needs.
                        ViewBag.Stylesheet = new Gallerel.Libraries.Model.Config.Stylesheet() { Template = template };
                        ViewBag.Body = cr.Content;
                        // Template compile errors pass the line and position of the failure to the
                        // error view.
                        ViewBag.LineNumber = tex.LineNumber;
                        ViewBag.LinePosition = tex.LinePosition;

                        Response.StatusCode = Http.StatusCodes.Status500InternalServerError;

                        // Return the view with the error
                        return PartialView("Error/500TransformMessage", tex);
                    }
                    catch (TransformMessageBodyException tex)
                    {
                        ViewBag.StatusCode = Http.StatusCodes.Status500InternalServerError;
                        ViewBag.Stylesheet = new Gallerel.Libraries.Model.Config.Stylesheet() { Template = template };
                        ViewBag.Body = cr.Content;
                        ViewBag.LineNumber = tex.LineNumber;
                        ViewBag.LinePosition = tex.LinePosition;

                        Response.StatusCode = Http.StatusCodes.Status500InternalServerError;

                        // Return the view with the error
                        return PartialView("Error/500TransformMessage", tex);
                    }
                    catch (TransformMessageException tex)
                    {
                        // This general transform failure carries no line or position, so only the
                        // template and body are passed on.
                        ViewBag.StatusCode = Http.StatusCodes.Status500InternalServerError;
                        ViewBag.Stylesheet = new Gallerel.Libraries.Model.Config.Stylesheet() { Template = template };
                        ViewBag.Body = cr.Content;

                        Response.StatusCode = Http.StatusCodes.Status500InternalServerError;

                        // Return the view with the error
                        return PartialView("Error/500TransformMessage", tex);
                    }

                    // Except for text-based content, each run of consecutive line breaks becomes a
                    // single tag. For example, "a\r\n\r\nb" becomes "a<br />b", because the + in
                    // the pattern merges the whole run.
                    if (isProbably != IsProbably.TextBased)
                    {
                        // Should replace all linebreaks - Looks bad otherwise!
                        var r = new System.Text.RegularExpressions.Regex(@"(\r\n|\r|\n)+");
                        cr.Content = r.Replace(cr.Content, "<br />");
                    }
                }

                // renderAsHTML is passed through to the view model, which decides how the content
                // is shown.
                return View("StylesheetContent", new Models.StylesheetContentModel(renderAsHTML, cr.Content));
            }
            catch (Exception he)
            {
                // Any other failure, including a short values list or a failing cache or API call,
                // ends here with the full-layout 500 view.
                ViewBag.StatusCode = Http.StatusCodes.Status500InternalServerError;
                Response.StatusCode = Http.StatusCodes.Status500InternalServerError;

                ViewBag.Title = "Error preparing message";
                ViewBag.UseLayout = true;

                var error = Helpers.ErrorHelper.CreateError500ViewModelFromException(he, true, "Error preparing message", new List<string>());

                return PartialView("Error/500", error);
            }
        }


        [Authorize(Policy = "Administrator")]
        public ActionResult Stylesheets()
        {
            return View();
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult Stylesheet(int? id)
        {
            // The page starts from this blank model when adding, and loads the stylesheet itself by id.
            ViewBag.StylesheetModel = JsonConvert.SerializeObject(new Gallerel.Libraries.Model.Config.Stylesheet
            {
                Name = "",
                Description = "",
                Template = "",
            });

            // A null id means the page is adding a new stylesheet rather than editing one.
            ViewBag.Id = id;

            // The cast to object makes this string the view model (the page title) instead of a
            // view name.
            return View((object)$"{(id.HasValue ? "Edit Stylesheet" : "Add Stylesheet")}");
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult Tags()
        {
            return View();
        }
    }
}
