/*
 * Gives the shared admin user notification view a default notification as JSON in ViewBag, along
 * with the optional id.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Common.Generic;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.ViewComponents
{
    public class UserNotificationPartial : ViewComponent
    {
        #region Properties

        public IViewComponentResult Invoke(int? id)
        {
            // StartDate is today at midnight. EndDate applies DateTimes.EndOf with the DAY unit to
            // today, then passes that to StartOf with the SECOND unit. The notification starts as
            // Offline, neither promoted nor global.
            ViewBag.UserNotificationModel = JsonConvert.SerializeObject(new UserNotification() { Title = "", Content = "", StartDate = DateTime.Today, EndDate = DateTimes.StartOf(DateTimes.EndOf(DateTime.Today, DateTimes.Unit.DAY), DateTimes.Unit.SECOND), Status = UserNotificationStatus.Offline, IsPromoted = false, IsGlobal= false });
            ViewBag.Id = id;

            return View("~/Views/shared/Admin/UserNotifications/UserNotificationPartial.cshtml");
        }

        #endregion
    }
}
