/*
 * Admin-only MVC actions that render the list, create, edit and detail pages for monitor views,
 * log views, search fields, applications, resources and categories. Create and edit pages get a
 * blank model serialized to JSON in ViewBag, plus the optional id in ViewBag.Id. For edit pages
 * the model stays blank. For new monitor and log views, the default roles are fetched from the web
 * API and each is given a full permission tree first. Detail pages for applications, resources and
 * categories fetch the entity from the API, through _getDataService or a named HttpClient, and
 * pass it as the view model. Whether an id was supplied decides between the "Add" and "Edit" view
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using LazyCache;
using Gallerel.Libraries.Authorization;
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using System.Net.Http;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class AdminController : Controller
    {
        #region MonitorView

        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> MonitorView(int? id, int? applicationId = null, int? monitorAgentId = null)
        {
            // Name, Description and the collections start as empty values rather than null, so the
            // serialized JSON always carries them. FilteredResources is left null and only created
            // when an application or agent filter is added below.
            MonitorView monitorView = new MonitorView { Name = "", Description = "", Roles = new List<Role>(), Alarms = new List<Alarm>(), Resources = new List<Resource>(), ExcludedResources = new List<ResourceExcluded>() };

            // Default roles and filters are only prepared when creating. With an id, the blank
            // model is sent and the view has only ViewBag.Id.
            if (!id.HasValue)
            {
                // Get all default roles.
                var responseRoles = await _getDataService.GetDataInApiCollection("api/roles/DefaultRolesInViews");
                var roles = responseRoles.ToObject<List<Role>>();

                foreach (var role in roles)
                {
                    var roleId = (int)role.RoleId;

                    // Any permissions that came with the role are replaced by one MonitorView
                    // grant with show, change and repair children, all permitted. A new view
                    // therefore starts open to every default role.
                    role.Permissions = new List<Permission> { new Permission {
                        ObjectType = PermissionObjectTypes.MonitorView,
                        Permitted = true,
                        RoleId = roleId,
                        Permissions = new List<Permission> {
                            new Permission { ObjectType = PermissionObjectTypes.MonitorView_Resource_Show, Permitted = true, RoleId = roleId },
                            new Permission { ObjectType = PermissionObjectTypes.MonitorView_Resource_Change, Permitted = true, RoleId = roleId },
                            new Permission { ObjectType = PermissionObjectTypes.MonitorView_Resource_Repair, Permitted = true, RoleId = roleId },
                        }
                    } };
                }

                monitorView.Roles = roles;

                // An applicationId prefills a resource filter and uses the application's name as
                // the view name. Any failure in the fetch or conversion is swallowed, so the page
                // still opens without the prefill.
                if (applicationId != null)
                {
                    try
                    {
                        var responseApplication = await _getDataService.GetDataInApiCollection($"api/Applications/{applicationId.Value}");
                        var application = responseApplication.ToObject<Application>();

                        if (application != null)
                        {
                            if (monitorView.FilteredResources == null)
                            {
                                monitorView.FilteredResources = new List<ResourcesInMonitorViews>();
                            }

                            // ApplicationId.Value throws when the id is null, and that exception
                            // is absorbed by the empty catch like a failed request.
                            monitorView.FilteredResources.Add(new ResourcesInMonitorViews { ApplicationId = application.ApplicationId.Value });
                            monitorView.Name = application.Name;
                        }
                    }
                    catch
                    {

                    }
                }

                // If both applicationId and monitorAgentId are given, both filters are added and
                // the agent's name wins, because it is assigned last.
                if (monitorAgentId != null)
                {
                    try
                    {
                        // basicModel=true is passed to the agent endpoint, and only the agent's id
                        // and name are used here.
                        var responseMonitorAgent = await _getDataService.GetDataInApiCollection($"api/MonitorAgents/{monitorAgentId.Value}?basicModel=true");
                        var monitorAgent = responseMonitorAgent.ToObject<MonitorAgent>();

                        if (monitorAgent != null)
                        {
                            if (monitorView.FilteredResources == null)
                            {
                                monitorView.FilteredResources = new List<ResourcesInMonitorViews>();
                            }

                            monitorView.FilteredResources.Add(new ResourcesInMonitorViews { MonitorAgentId = monitorAgent.MonitorAgentId.Value });
                            monitorView.Name = monitorAgent.Name;
                        }
                    }
                    catch
                    {

                    }
                }
            }

            // Each TimeUnit name is paired with its numeric value for the view. For example, a
            // member named Minutes with value 2 becomes {"Id":2,"Name":"Minutes"}.
            var timeUnits = Enum.GetNames(typeof(TimeUnit)).Select((name) => { return new { Id = (int)Enum.Parse(typeof(TimeUnit), name), Name = name }; }).ToArray();

            ViewBag.TimeUnits = JsonConvert.SerializeObject(timeUnits);
            ViewBag.MonitorViewModel = JsonConvert.SerializeObject(monitorView);
            ViewBag.Id = id;

            // The view name contains spaces and is chosen only by whether id is present, not by
            // its value.
            return View(id.HasValue ? "Edit Monitor View" : "Add Monitor View");
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult MonitorViews()
        {
            return View();
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult MonitorAgents()
        {
            return View();
        }

        #endregion

        #region LogView

        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> LogViewAsync(int? id)
        {
            // Roles starts empty so that in edit mode the model serializes Roles as an empty list,
            // with no default roles.
            var roles = new List<Role>();

            if (!id.HasValue)
            {
                // Get all default roles.
                var responseRoles = await _getDataService.GetDataInApiCollection("api/roles/DefaultRolesInViews");
                roles = responseRoles.ToObject<List<Role>>();

                foreach (var role in roles)
                {
                    var roleId = (int)role.RoleId;

                    // Log views get a single LogView grant with only a message-show child, unlike
                    // the three children monitor views receive.
                    role.Permissions = new List<Permission> { new Permission {
                        ObjectType = PermissionObjectTypes.LogView,
                        Permitted = true,
                        RoleId = roleId,
                        Permissions = new List<Permission> {
                            new Permission { ObjectType = PermissionObjectTypes.LogView_Message_Show, Permitted = true, RoleId = roleId },
                        }
                    } };
                }
            }

            ViewBag.LogViewModel = JsonConvert.SerializeObject(new LogView { Name = "", Description = "", Roles = roles, MessageTypes = new List<MessageType>(), EndPoints = new List<EndPoint>() });
            ViewBag.Id = id;
            // The flag is cached for 15 minutes under a key equal to its API path. Page loads
            // within that window reuse the value instead of calling the API again.
            ViewBag.AllowResubmit = await _cache.GetOrAddAsync("api/systemParameters/AllowResubmit", async () =>
            {
                var responseAllowResubmitData = await _getDataService.GetDataInApiCollection("api/systemParameters/AllowResubmit");

                return responseAllowResubmitData.ToBolean();
            }, TimeSpan.FromMinutes(15));
            // Same cache-or-fetch pattern for the repair flag, under its own key and with its own
            // 15-minute expiry.
            ViewBag.AllowRepair = await _cache.GetOrAddAsync("api/systemParameters/AllowRepair", async () =>
            {
                var responseAllowResubmitData = await _getDataService.GetDataInApiCollection("api/systemParameters/AllowRepair");

                return responseAllowResubmitData.ToBolean();
            }, TimeSpan.FromMinutes(15));

            return View(id.HasValue ? "Edit Log View" : "Add Log View");
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult LogViews()
        {
            return View();
        }

        #endregion

        #region SearchField

        [Authorize(Policy = "Administrator")]
        public ActionResult SearchField(int? id)
        {
            // A new search field defaults to data type id 1, named "Text", with no expressions or
            // links.
            ViewBag.SearchFieldModel = JsonConvert.SerializeObject(new SearchField
            {
                Name = "",
                Description = "",
                SearchFieldDataType = new SearchFieldDataType { SearchFieldDataTypeId = 1, Name = "Text" },
                SearchFieldExpressions = new List<SearchFieldExpression>(),
                SearchFieldLinks = new List<SearchFieldLink>()
            });
            ViewBag.Id = id;

            return View(id.HasValue ? "Edit Search Field" : "Add Search Field");

        }

        [Authorize(Policy = "Administrator")]
        public ActionResult SearchFields()
        {
            return View();
        }

        #endregion

        #region Application

        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> ApplicationAsync(int id)
        {
            ViewBag.Id = id;

            // The result of ToObject is passed to the view without a null check.
            var responseApplication = await _getDataService.GetDataInApiCollection($"api/Applications/{id}");
            var application = responseApplication.ToObject<Application>();

            return View(application);
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult Applications()
        {
            return View();
        }

        #endregion

        #region Resource

        /// <summary>
        /// Get Resource with id.
        /// </summary>
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> ResourceAsync(int id, string tab = null)
        {
            ViewBag.Id = id;

            // A named HttpClient is used here instead of _getDataService so that a failed status
            // can be read, logged with the response body, and turned into a redirect.
            var client = _httpClientFactory.CreateClient("WebApiClient");
            var response = await client.GetAsync($"api/Resources/{id}");

            if (!response.IsSuccessStatusCode)
            {
                var error = await response.Content.ReadAsStringAsync();
                _logger.LogError("Failed to get Resource with id {id}. Error: {error} Status code: {responseStatusCode}", id, error, response.StatusCode);
                // Error/Index receives the API's numeric status code, for example 404 when the
                // resource does not exist.
                return RedirectToAction("Index", "Error", new { statusCode = (int)response.StatusCode });
            }

            var contentString = await response.Content.ReadAsStringAsync();
            // The body is parsed as an ApiCollection envelope with the controller's shared
            // serializer settings, then unwrapped into a Resource.
            var resource = JsonConvert.DeserializeObject<ApiCollection>(contentString, _jsonSerializerSettings).ToObject<Resource>();
            // Only "history" can be selected as a tab. A blank or unrecognized tab leaves
            // ViewBag.ActiveTab unset.
            var activeTabs = new[] { "history" };

            if (!string.IsNullOrWhiteSpace(tab))
            {
                foreach (var activeTab in activeTabs)
                {
                    // The first entry that Strings.Compare matches is used, and the loop stops
                    // there.
                    if (Strings.Compare(activeTab, tab))
                    {
                        ViewBag.ActiveTab = activeTab;
                        break;
                    }
                }
            }

            // resource?.Name keeps the breadcrumb title null instead of throwing when unwrapping
            // yields no resource.
            return View(new ResourceViewModel { BredcrumbPageTitle = resource?.Name, Resource = resource });
        }

        /// <summary>
        /// Unlike the other actions, this one is gated by an active-part attribute and a repository
        /// policy rather than the Administrator policy. It renders a shared partial scoped to
        /// resources.
        /// </summary>
        [GallerelActivePart(Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.ACS_Restmessages)]
        [Authorize(Policy = "Repository_A:Repository_CustomMetaDatas")]
        public PartialViewResult ResourceCustomMetaDataView(int id)
        {
            // The partial is built for the resource repository type under the unique name
            // "resource".
            return PartialView("Log/CustomMetaDatas", new CustomMetaDataViewItemModel(id, CustomMetaDataRepositoryTypes.Resources, uniqueName: "resource"));
        }

        /// <summary>
        /// Resource list
        /// </summary>
        [Authorize(Policy = "Administrator")]
        public ActionResult Resources()
        {
            return View();
        }

        #endregion

        #region Category

        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult> CategoryAsync(int id)
        {
            ViewBag.Id = id;

            // Loaded through the same API collection helper as applications, and likewise passed
            // to the view without a null check.
            var responseCategory = await _getDataService.GetDataInApiCollection($"api/Categories/{id}");
            var category = responseCategory.ToObject<Category>();

            return View(category);
        }

        [Authorize(Policy = "Administrator")]
        public ActionResult Categories()
        {
            return View();
        }

        #endregion
    }
}
