/*
 * Gives the shared admin display field configuration view an empty configuration as JSON in
 * ViewBag, together with the optional id the caller passed.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.ViewComponents
{
    public class DisplayFieldConfigurationPartial : ViewComponent
    {
        #region Properties

        public IViewComponentResult Invoke(int? id)
        {
            // The empty strings and the empty DisplayFields list make the JSON carry "" and [] for
            // these properties rather than null.
            ViewBag.DisplayFieldConfigurationModel = JsonConvert.SerializeObject(new DisplayFieldConfiguration() { Name = "", Description = "", DisplayFields = new List<DisplayField>() });
            ViewBag.Id = id;

            return View("~/Views/shared/Admin/DisplayFieldConfigurations/DisplayFieldConfigurationPartial.cshtml");
        }

        #endregion
    }
}
