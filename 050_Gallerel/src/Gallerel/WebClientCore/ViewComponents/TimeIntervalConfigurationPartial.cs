/*
 * Builds the JSON the shared admin time interval configuration view needs: a list of every
 * TimeUnit member and a blank configuration. The optional id also goes into ViewBag.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Model.Config;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.ViewComponents
{
    public class TimeIntervalConfigurationPartial : ViewComponent
    {
        #region Properties

        public IViewComponentResult Invoke(int? id, int? timeIntervalConfigurationId)
        {
            // Each enum name is parsed back to its member, so every entry pairs the numeric value
            // with the name. For example, Minute becomes {id: its int value, text: "Minute"}.
            var units = Enum.GetNames(typeof(TimeUnit)).Select(name => new { id = (int)Enum.Parse(typeof(TimeUnit), name), text = name }).ToArray();
            ViewBag.TimeUnits = JsonConvert.SerializeObject(units);

            // Name and Description start empty, and detailed time search starts off.
            ViewBag.TimeIntervalConfigurationModel = JsonConvert.SerializeObject(new TimeIntervalConfig() { Name = "", Description = "", AllowDetailedTimeSearch=false });
            ViewBag.Id = id;

            // Renders the time interval configuration view named after this component.
            return View("~/Views/shared/Admin/TimeIntervals/TimeIntervalConfigurationPartial.cshtml");
        }

        #endregion
    }
}
