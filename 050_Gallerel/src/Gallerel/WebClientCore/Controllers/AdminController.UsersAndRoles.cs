/*
 * Admin-only MVC actions that prepare the edit and list pages for alarms, external instances,
 * roles, users, Windows AD groups, time intervals and time interval configurations. Edit actions
 * take an optional id; when one is given, the record is fetched from the matching api path, and a
 * failure redirects to the Error controller with the route values returned by _getDataService.
 * Each edit page gets a title string as its model, "Edit ..." or "Add ...", and most also get a
 * blank template object serialized to JSON in ViewBag. The two AD group actions first check a
 * system parameter that is cached for 15 minutes.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class AdminController : Controller
    {
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> AlarmPlugin(int? id)
        {
            ViewBag.Id = id;

            Alarm alarm = null;

            if (id.HasValue)
            {
                // A non-null redirect means the fetch failed, and its route values are passed on
                // to the error page unchanged.
                var (redirect, apiCollection) = await _getDataService.GetDataWithRedirectOnError($"api/Alarms/{id}");

                if (redirect != null)
                {
                    return RedirectToAction("Index", "Error", redirect);
                }

                alarm = apiCollection.ToObject<Alarm>();
            }

            // The cast to object is needed because View(string) would treat the string as a view
            // name rather than as the model. With no id, or an alarm with no name, the model is an
            // empty string.
            return View((object)$"{alarm?.Name ?? string.Empty}");

        }


        [Authorize(Policy = "Administrator")]
        public ActionResult ExternalInstances()
        {
            return View();
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult ExternalInstance(int? id)
        {
            // The empty template is handed to the page as JSON, so the client form has a blank
            // object to fill whether adding or editing.
            ViewBag.ExternalInstanceModel = Newtonsoft.Json.JsonConvert.SerializeObject(new ExternalInstance
            {
                Name = "",
                Description = ""
            });

            if (id.HasValue)
            {
                ViewBag.Id = id.Value;
            }

            // The title here depends only on whether an id was supplied, because no record is
            // fetched.
            return View((object)$"{(id.HasValue ? "Edit External Instance" : "Add External Instance")}");
        }


        [Authorize(Policy = "Administrator")]
        public ActionResult Roles()
        {
            return View();
        }

        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> RoleAsync(int? id)
        {
            // A new role template starts with both the Objects and Administrator permissions set
            // to permitted.
            ViewBag.RoleModel = Newtonsoft.Json.JsonConvert.SerializeObject(new Role
            {
                Name = "",
                Description = "",
                Permissions = [
                    new Permission {
                        ObjectType = Libraries.Model.Config.Permissions.PermissionObjectTypes.Objects,
                        Permitted = true
                    },
                    new Permission {
                        ObjectType = Libraries.Model.Config.Permissions.PermissionObjectTypes.Administrator,
                        Permitted = true
                    }],
            });

            Role role = null;

            if (id.HasValue)
            {
                var (redirect, apiCollection) = await _getDataService.GetDataWithRedirectOnError($"api/Roles/{id}");

                if (redirect != null)
                {
                    return RedirectToAction("Index", "Error", redirect);
                }

                // If deserialization throws, the warning is logged with the raw collection and
                // role stays null. The page then gets the "Add Role" title even though ViewBag.Id
                // still holds the requested id.
                try
                {
                    role = apiCollection.ToObject<Role>();
                }
                catch (Exception err)
                {
                    Microsoft.Extensions.Logging.ILogger logger = Gallerel.Libraries.StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(AdminController));
                    Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(logger, err, "Failed to deserialize data from api/Roles/{id}, data: {apiCollection.Collection}",
                        id, apiCollection.Collection);
                }
            }

            ViewBag.Id = id;

            return View((object)$"{(role != null ? "Edit Role" : "Add Role")}");
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult Users()
        {
            return View();
        }

        /// <summary>
        /// ActionName maps this method to the "User" route, so the method itself can keep the
        /// Async-suffixed name.
        /// </summary>
        [ActionName("User")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> GetUserAsync(int? id)
        {
            User user = null;

            if (id.HasValue)
            {
                var (redirect, apiCollection) = await _getDataService.GetDataWithRedirectOnError($"api/Users/{id}");

                if (redirect != null)
                {
                    return RedirectToAction("Index", "Error", redirect);
                }

                // The fetched user decides only the title. The template below is always blank, so
                // the page presumably loads the record itself using ViewBag.Id.
                user = apiCollection.ToObject<User>();
            }

            ViewBag.UserModel = Newtonsoft.Json.JsonConvert.SerializeObject(new User
            {
                Name = "",
                Description = "",
                Domain = "",
                DomainUserName = "",
                MailAddress = "",
            });

            ViewBag.Id = id;

            return View((object)$"{(user != null ? "Edit User" : "Add User")}");
        }

        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> ActiveDirectoryGroupsAsync()
        {
            // The cache key is also the api path passed to GetDataInApiCollection. Because this
            // action and ActiveDirectoryGroupAsync use the same key, they share one cached value.
            string cacheKey = $"api/systemParameters/UseActiveDirectoryGroups";

            // LazyCache runs the factory only when no entry exists, then keeps the result for 15
            // minutes. A change to the parameter can therefore take up to 15 minutes to be seen
            // here.
            var useActiveDirectoryGroups = await _cache.GetOrAdd(cacheKey,
                async () =>
                {
                    var apiCollection = await _getDataService.GetDataInApiCollection(cacheKey);
                    return apiCollection.ToBolean();
                }, new TimeSpan(0, 15, 0));

            // When AD groups are disabled, the page is not shown at all and the user is sent to
            // the home page.
            if (!useActiveDirectoryGroups)
            {
                return RedirectToAction("Index", "Home");
            }

            return View();
        }

        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> ActiveDirectoryGroupAsync(int? id)
        {
            string cacheKey = $"api/systemParameters/UseActiveDirectoryGroups";

            var useActiveDirectoryGroups = await _cache.GetOrAdd(cacheKey,
                async () =>
                {
                    var apiCollection = await _getDataService.GetDataInApiCollection(cacheKey);
                    return apiCollection.ToBolean();
                }, new TimeSpan(0, 15, 0));

            // This gate runs before any fetch, so with the feature off even a valid id redirects
            // home.
            if (!useActiveDirectoryGroups)
            {
                return RedirectToAction("Index", "Home");
            }

            ViewBag.ActiveDirectoryGroupModel = Newtonsoft.Json.JsonConvert.SerializeObject(new ActiveDirectoryGroup
            {
                Name = "",
                Description = "",
                Domain = "",
                DomainGroupName = "",
            });

            ActiveDirectoryGroup group = null;

            if (id.HasValue)
            {
                var (redirect, apiCollection) = await _getDataService.GetDataWithRedirectOnError($"api/ActiveDirectoryGroups/{id}");

                if (redirect != null)
                {
                    return RedirectToAction("Index", "Error", redirect);
                }

                group = apiCollection.ToObject<ActiveDirectoryGroup>();
            }

            ViewBag.Id = id;

            // The title follows the fetched group, so an id alone does not make this an edit page.
            return View((object)$"{(group != null ? "Edit Windows AD Group" : "Add Windows AD Group")}");
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult TimeInterval(int? id, int? timeIntervalConfigurationId)
        {
            ViewBag.Id = id;
            // The parent configuration id is passed through unchanged, so the page can tie the
            // interval to its configuration when saving.
            ViewBag.TimeIntervalConfigurationId = timeIntervalConfigurationId;

            // New intervals default to 1 minute with an empty description.
            ViewBag.TimeIntervalModel = Newtonsoft.Json.JsonConvert.SerializeObject(new Gallerel.Libraries.Model.Config.TimeInterval
            {
                Quantity = 1,
                Unit = TimeUnit.Minutes,
                Description = ""
            });

            return View((object)$"{(id.HasValue ? "Edit Time Interval" : "Add Time Interval")}");
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult TimeIntervals()
        {
            // Each TimeUnit member becomes a Value/Text pair. For example, Minutes yields Text
            // "Minutes" with Value set to that member's underlying integer, so the client can map
            // between names and stored numbers.
            var timeUnits = Enum.GetNames(typeof(TimeUnit))
               .Select(name => new
               {
                   Value = (int)Enum.Parse(typeof(TimeUnit), name),
                   Text = name
               })
               .ToArray();

            ViewBag.TimeUnits = Newtonsoft.Json.JsonConvert.SerializeObject(timeUnits);

            return View();
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult TimeIntervalConfiguration(int? id)
        {
            // This is the same enum list as in TimeIntervals, rebuilt on every request.
            var timeUnits = Enum.GetNames(typeof(TimeUnit))
               .Select(name => new
               {
                   Value = (int)Enum.Parse(typeof(TimeUnit), name),
                   Text = name
               })
               .ToArray();

            ViewBag.TimeUnits = Newtonsoft.Json.JsonConvert.SerializeObject(timeUnits);

            ViewBag.Id = id;

            // A new configuration starts with detailed time search turned off.
            ViewBag.TimeIntervalConfigurationModel = Newtonsoft.Json.JsonConvert.SerializeObject(new TimeIntervalConfig
            {
                Name = "",
                Description = "",
                AllowDetailedTimeSearch = false,
            });

            return View((object)$"{(id.HasValue ? "Edit Time Interval Configuration" : "Add Time Interval Configuration")}");
        }
    }
}
