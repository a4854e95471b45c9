/*
 * Gives the shared admin log database view a blank log database as JSON in ViewBag, along with the
 * caller's optional id.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Model.Config;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.ViewComponents
{
    public class LogDatabasePartial : ViewComponent
    {
        #region Properties

        public IViewComponentResult Invoke(int? id)
        {
            // Text fields start as empty strings and both flags as false.
            ViewBag.LogDatabaseModel = JsonConvert.SerializeObject(new LogDatabase() { Database = "", Server = "", Description = "", IsReadOnly = false, IsRemoteServer = false });
            ViewBag.Id = id;

            return View("~/Views/shared/Admin/LogDatabases/LogDatabasePartial.cshtml");
        }

        #endregion
    }
}
