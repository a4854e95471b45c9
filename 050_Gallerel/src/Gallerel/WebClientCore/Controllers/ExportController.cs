using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Parcels.Types;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;

namespace Gallerel.WebClientCore.Controllers
{
    public class ExportController : Controller
    {
        /// <summary>
        /// Generate the ExportDataModal. Show select options.
        /// </summary>
        [ViewBagActionFilter(Order = int.MinValue)]
        [Authorize(Policy = "Authenticated")]
        public ActionResult Index(ParcelType type, int? id)

        {
            // An undefined enum value yields an empty partial page name instead of null.
            ViewBag.PartialPage = Enum.GetName(typeof(ParcelType), type) ?? string.Empty;
            // The literal "null" is passed to the view when no id is given.
            ViewBag.Id = id.HasValue ? id.Value.ToString() : "null";

            return View();
        }

        /// <summary>
        /// Use HttpGetAttribute as Safari wants to have a predictable download.
        /// HttpPost will not work as expected from Safari, since it can't use JavaScript POST.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult Download(string file)
        {
            // The export was cached earlier under the file key, and a missing entry means it
            // expired or was never created.
            var apiCache = new Cache();

            var cachedItems = (DownloadModel)apiCache.Get(file);

            if (cachedItems == null)
            {
                // The message tells the user that the cached export only lasts 60 seconds before
                // the download must begin.
                ViewBag.Message = $"The export '{file}' could not be found any more download must begin within 60 seconds";
                ViewBag.StatusCode = 404;

                Response.StatusCode = 404;
                return PartialView("Error/404");
            }

            // The cached string data is streamed as JSON, and the stored file name becomes the
            // download name.
            return this.File(Strings.GenerateStreamFromString(cachedItems.Data), "application/json", cachedItems.Filename);
        }
    }
}
