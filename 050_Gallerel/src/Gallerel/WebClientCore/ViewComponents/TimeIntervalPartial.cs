/*
 * Supplies the shared admin time interval view with JSON for a default interval and the TimeUnit
 * choices, plus both optional ids.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Model.Config;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.ViewComponents
{
    public class TimeIntervalPartial : ViewComponent
    {
        #region Properties

        public IViewComponentResult Invoke(int? id, int? timeIntervalConfigurationId)
        {
            // A new interval defaults to a quantity of 1 in TimeUnit.Minute.
            ViewBag.TimeIntervalModel = JsonConvert.SerializeObject(new TimeInterval() { Quantity = 1, Unit = TimeUnit.Minute, Description = "" });
            // Builds the same {id, text} list as the configuration component, from each enum name
            // and its parsed int value.
            var units = Enum.GetNames(typeof(TimeUnit)).Select(name => new { id = (int)Enum.Parse(typeof(TimeUnit), name), text = name }).ToArray();
            ViewBag.TimeUnits = JsonConvert.SerializeObject(units);
            ViewBag.Id = id;
            // Keeps the parent configuration id next to the interval id for the view.
            ViewBag.TimeIntervalConfigurationId = timeIntervalConfigurationId;

            return View("~/Views/shared/Admin/TimeIntervals/TimeIntervalPartial.cshtml");
        }

        #endregion
    }
}
