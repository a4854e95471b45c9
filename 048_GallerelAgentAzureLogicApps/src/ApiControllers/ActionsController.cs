/*
 * Serves the actions this agent offers for Logic Apps, failed runs, resource groups, subscriptions
 * and log configurations, and runs them. The GET actions endpoint returns a collection of action
 * descriptors picked by a category filter. Every other endpoint asks ActionsStrategyFactory for a
 * strategy keyed by the request's category name. It hands that strategy the unprotected settings,
 * the view renderer and the scope factory, then forwards the resource, category and application
 * names and the full request URL. The strategy's status code and DTO are returned unchanged; Edit
 * alone adds ETag handling so it can answer 304.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Abstractions;
using Gallerel.Agent.AzureLogicApps.ActionStrategies;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.Agent;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Agent.Core;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.Core.Services;

namespace Gallerel.Agent.AzureLogicApps.ApiControllers
{
    /// <summary>
    /// Authorize on the class covers every endpoint, the action listing included. ApiController
    /// turns on binding-source inference and automatic 400 responses when model binding fails.
    /// </summary>
    [ApiController]
    [Authorize]
    public class ActionsController : ControllerBase
    {
        private readonly IViewRenderService _viewRenderService;
        private readonly ILogger<ActionsController> _logger;
        /// <summary>
        /// Not used here directly; it is passed unchanged to every strategy the factory builds.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Builds the per-category strategy that each endpoint delegates to.
        /// </summary>
        private readonly ActionsStrategyFactory _actionsStrategyFactory;
        /// <summary>
        /// Holds the settings after Unprotect, not the raw options value. Only the constructor
        /// assigns it.
        /// </summary>
        private SettingsModel _settingsModel;

        /// <summary>
        /// Dependencies are injected per controller instance, and every endpoint below shares them
        /// through the fields.
        /// </summary>
        public ActionsController(IViewRenderService viewRenderService,
            ILogger<ActionsController> logger,
            IServiceScopeFactory serviceScopeFactory, IOptionsSnapshot<SettingsModel> optionsSnapshot,
            ISettingsProtectionService<SettingsModel > settingsProtectionService, ActionsStrategyFactory actionsStrategyFactory)
        {
            _viewRenderService = viewRenderService;
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
            _actionsStrategyFactory = actionsStrategyFactory;
            // Unprotect runs once per construction, so each strategy receives settings that are
            // already unprotected.
            _settingsModel = settingsProtectionService.Unprotect(optionsSnapshot.Value);
        }


        /// <summary>
        /// An empty or unrecognised filter still gives a successful response: a collection with
        /// version 1.0.0 and an empty Items list.
        /// </summary>
        [Route("actions")]
        [HttpGet]
        public ApiCollection Get(string filter = "")
        {
            _logger.LogDebug("Get actions");

            // Items starts empty so that the loop below can append to it.
            var collection = new Collection()
            {
                Version = "1.0.0",
                Items = new List<Item>()
            };

            // The filter decides which fixed set of descriptors comes back. See GetActions.
            var actions = GetActions(filter);

            foreach (var action in actions)
            {
                // Each descriptor becomes the Data of its own Item, in the order GetActions added
                // it.
                var item = new Item()
                {
                    Data = action
                };

                collection.Items.Add(item);
            }

            return new ApiCollection
            {
                Collection = collection,
            };
        }

        /// <summary>
        /// Builds a new list of descriptors on every call. The filter is compared with plain string
        /// equality, which is ordinal and case-sensitive, against each category's Name. A match
        /// gives seven actions for LOGICAPP and two each for LOGICAPPFAILEDRUNS,
        /// AZURERESOURCEGROUP, AZURESUBSCRIPTION and LOGCONFIGURATION; anything else gives an empty
        /// list.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetActions(string filter = "")
        {
            var resourceNameField = new Field()
            {
                Name = "resourceName",
                FieldType = FieldType.TEXTBOX,
                Description = "Name of the Resource"
            };

            var categoryNameField = new Field()
            {
                Name = "categoryName",
                FieldType = FieldType.TEXTBOX,
                Description = "Name of the Category"
            };

            var applicationNameField = new Field()
            {
                Name = "applicationName",
                FieldType = FieldType.TEXTBOX,
                Description = "Name of the Application"
            };

            // One list instance is shared as Fields by every descriptor built in this call.
            // Changing it through one action changes it for all of them. The three field names
            // match the resourceName, categoryName and applicationName inputs the endpoints read.
            var actionFields = new List<Field> { resourceNameField, categoryNameField, applicationNameField };

            var actions = new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>();

            // The chain stops at the first match, so a filter never collects actions from two
            // categories.
            if (filter == CategoryTypes.LOGICAPP.Name)
            {
                // The Name and POST method agree with the enablelogicapp endpoint below. The
                // ActionId is a fixed GUID literal, the same on every call.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("82DDBF0B-76CE-445B-A1A5-0604248E7B7F"),
                    DisplayName = "Enable",
                    Name = "EnableLogicApp",
                    Description = "Enable the Logic App",
                    Method = "POST",
                    Fields = actionFields
                });

                // Pairs with the disablelogicapp POST endpoint.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("C1F9FFB9-AE8F-403F-AC53-47A79A0FD5A0"),
                    DisplayName = "Disable",
                    Name = "DisableLogicApp",
                    Description = "Disable the Logic App",
                    Method = "POST",
                    Fields = actionFields
                });

                // Pairs with the details GET endpoint. The strategy there is chosen by category,
                // so this shares the Name Details with the other categories but keeps its own
                // ActionId.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("5B5164E2-03F6-4952-B079-31542627C5B9"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = "Display Logic Apps details",
                    Method = "GET",
                    Fields = actionFields
                });

                // Pairs with the inactivate POST endpoint.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("FC48D32A-08AD-470C-86C3-DEA6EC0F644B"),
                    DisplayName = "Inactivate",
                    Name = "Inactivate",
                    Description = "Inactivate Monitoring of the Logic App",
                    Method = "POST",
                    Fields = actionFields
                });


                // The DisplayName differs from the Name, Edit, which pairs with the edit GET
                // endpoint that also sends an ETag.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("58413B11-DB3B-43ED-9931-F6D79619328F"),
                    DisplayName = "Edit thresholds",
                    Name = "Edit",
                    Description = "Manage monitoring thresholds",
                    Method = "GET",
                    Fields = actionFields
                });

                // Pairs with the IgnoreEvaluation POST route.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("E36B8182-A998-4817-BBFF-AC73F9950E93"),
                    DisplayName = "Ignore evaluation errors",
                    Name = "IgnoreEvaluation",
                    Description = "Reset evaluation for errors and warnings until the look-back timespan has elapsed",
                    Method = "POST",
                    Fields = actionFields
                });

                // Pairs with the workflowrunshistory GET endpoint, which also takes optional
                // paging and filter query values.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("5A186BE4-0B31-4CC9-95F0-6BB74EE96525"),
                    DisplayName = "View history",
                    Name = "WorkflowRunsHistory",
                    Description = "Display Logic Apps run history",
                    Method = "GET",
                    Fields = actionFields
                });
            } else if (filter == CategoryTypes.LOGICAPPFAILEDRUNS.Name)
            {
                // Pairs with the listfailedworkflowruns GET endpoint, where a missing or
                // non-positive page becomes 1.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("45C4DF73-74D1-4A10-9781-24C1FDB68E68"),
                    DisplayName = "Manage failed runs",
                    Name = "ListFailedWorkflowRuns",
                    Description = "List failed Logic App runs",
                    Method = "GET",
                    Fields = actionFields
                });

                // Pairs with the clearallfailedworkflowruns POST endpoint.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("6C8EB3BB-5527-4710-B57A-C2129E3BD0E6"),
                    DisplayName = "Clear all failed runs ",
                    Name = "ClearAllFailedWorkflowRuns",
                    Description = "Clear failed Logic App runs",
                    Method = "POST",
                    Fields = actionFields
                });
            } else if (filter == CategoryTypes.AZURERESOURCEGROUP.Name)
            {
                // Same Name as the Logic App Details action but a different ActionId. Both reach
                // the details endpoint, which tells them apart by categoryName.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("5BCA1E7F-6A84-43A9-9EAA-77987520BD5D"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = "Display Resource Group details.",
                    Method = "GET",
                    Fields = actionFields
                });


                // Pairs with the statistics GET endpoint, running the resource-group strategy.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("698B70A1-3C80-451B-9B30-FD13F645DFFF"),
                    DisplayName = "Statistics",
                    Name = "Statistics",
                    Description = "Display statistics about Logic Apps in the Resource Group details",
                    Method = "GET",
                    Fields = actionFields
                });
            } else if (filter == CategoryTypes.AZURESUBSCRIPTION.Name)
            {
                // Subscription-level Details, again told apart only by category when it is run.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("DF2D4178-5DE5-48C1-9C29-ACCFEA63F5FB"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = "Display Azure Subscription details.",
                    Method = "GET",
                    Fields = actionFields
                });

                // Same Statistics name as the resource-group action, but the strategy is built
                // from the subscription category.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("D6FE5B1C-82FF-40B1-94DB-EE55E6797F38"),
                    DisplayName = "Statistics",
                    Name = "Statistics",
                    Description = "Display statistics about Logic Apps for all the Resource Groups",
                    Method = "GET",
                    Fields = actionFields
                });
            } else if (filter == CategoryTypes.LOGCONFIGURATION.Name)
            {
                // Log configuration Details, reaching the details endpoint like the other Details
                // actions.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("B748D8A9-BEB5-4231-91CA-3D9ED5063D02"),
                    DisplayName = "Details",
                    Name = "Details",
                    Description = "Display Log Configuration details.",
                    Method = "GET",
                    Fields = actionFields
                });
                // Pairs with the diagnosticssettings GET endpoint.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("EA3DA0AF-DCAF-4BDD-9051-582A4E34CDE7"),
                    DisplayName = "Manage Diagnostic settings",
                    Name = "DiagnosticsSettings",
                    Description = "Manage Diagnostic Settings",
                    Method = "GET",
                    Fields = actionFields
                });
            }

            // May be empty, and the caller handles that without special treatment.
            return actions;
        }

        /// <summary>
        /// The body supplies all three names. CategoryName both picks the strategy and is passed on
        /// to it.
        /// </summary>
        [Route("enablelogicapp")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> EnableLogicApp([FromBody] ActionPostRequest postRequest)
        {
            // A new strategy is built for each request. The URL passed below comes from
            // GetDisplayUrl, which includes scheme, host, path and query string.
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(postRequest.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.Enable(
                postRequest.ResourceName,
                postRequest.CategoryName,
                postRequest.ApplicationName,
                new Uri(HttpContext.Request.GetDisplayUrl()));

            // Returns whatever status the strategy decided, with its DTO as the body, error cases
            // included.
            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        [Route("disablelogicapp")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> DisableLogicApp([FromBody] ActionPostRequest postRequest)
        {
            // Same flow as EnableLogicApp. Here the status is received as a nullable
            // HttpStatusCode, so the cast at the return relies on the strategy setting it.
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(postRequest.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode? httpStatusCode) = await actionStrategy.Disable(
                postRequest.ResourceName,
                postRequest.CategoryName,
                postRequest.ApplicationName,
                new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// A POST that forwards the three body names to the strategy's Inactivate. The status is
        /// nullable, as in DisableLogicApp.
        /// </summary>
        [Route("inactivate")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> Inactivate([FromBody] ActionPostRequest postRequest)
        {
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(postRequest.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode? httpStatusCode) = await actionStrategy.Inactivate(
                postRequest.ResourceName,
                postRequest.CategoryName,
                postRequest.ApplicationName,
                new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// GET with names taken from the query string. The strategy always runs first, and the ETag
        /// is then computed from its DTO. So a 304 saves response bytes but not the strategy's
        /// work.
        /// </summary>
        [Route("edit")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> Edit(string resourceName, string categoryName, string applicationName)
        {
            // The strategy is chosen from the query categoryName, not from a request body.
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(categoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.Edit(resourceName, categoryName, applicationName, new Uri(HttpContext.Request.GetDisplayUrl()));

            // Takes the first If-None-Match value as it stands, without parsing. If the header is
            // absent this is null.
            var eTagHeaderValueAsBase64String = HttpContext.Request.Headers["If-None-Match"].FirstOrDefault();
            // The tag comes from the DTO's content, so an identical DTO gives an identical tag.
            var clientResponseETag = ETagCreator.CreateETag(jsonCollectionDto);

            // A missing or empty header always gets the full response. Example: the client sends
            // back the tag it got last time and the DTO is unchanged, so the strings match and the
            // result is 304.
            if (!string.IsNullOrEmpty(eTagHeaderValueAsBase64String) && clientResponseETag == eTagHeaderValueAsBase64String)
            {
                // The tag is repeated on the 304 so the client keeps the current value.
                HttpContext.Response.Headers.Add("ETag", clientResponseETag);

                // Returns 304 with no body, whatever status the strategy returned.
                return StatusCode((int)HttpStatusCode.NotModified);
            }

            // Every full response carries the tag, so the next request can send it as
            // If-None-Match.
            HttpContext.Response.Headers.Add("ETag", clientResponseETag);

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// Serves the Details action of every category listed above. The categoryName query value
        /// decides which strategy answers.
        /// </summary>
        [Route("details")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> Details(string resourceName, string categoryName, string applicationName, [FromServices] IServiceScopeFactory serviceScopeFactory)
        {
            // Uses the injected field, not the parameter of the same type.
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(categoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode? httpStatusCode) = await actionStrategy.Details(resourceName, categoryName, applicationName, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// Serves both the resource-group and subscription Statistics actions, separated by
        /// categoryName.
        /// </summary>
        [Route("statistics")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> Statistics(string resourceName, string categoryName, string applicationName)
        {
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(categoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.Statistics(resourceName, categoryName, applicationName, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// The date range and status code filters are passed on as raw strings. Parsing or
        /// rejecting them is left to the strategy.
        /// </summary>
        [Route("workflowrunshistory")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> WorkflowRunsHistory(string resourceName, string categoryName, string applicationName, int? page, string dateTimeFrom, string dateTimeTo, string statusCodeIds)
        {
            // Only a missing page becomes 1. For example, no page parameter means page 1, but
            // page=0 or a negative value is forwarded as given.
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(categoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.WorkflowRunsHistory(resourceName, categoryName, applicationName, page.HasValue ? page.Value : 1, dateTimeFrom, dateTimeTo, statusCodeIds, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// Because page is a non-nullable int, leaving it out binds 0.
        /// </summary>
        [Route("listfailedworkflowruns")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> ListFailedWorkflowRuns(string resourceName, string categoryName, string applicationName, int page)
        {
            // Both a missing page (0) and a negative one become 1. For example, page=-3 sends 1 to
            // the strategy, while page=4 is forwarded as 4.
            if (page <= 0)
            {
                page = 1;
            }

            var actionStrategy = _actionsStrategyFactory.CreateStrategy(categoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.ListFailedWorkflowRuns(resourceName, categoryName, applicationName, page, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// The route is mixed-case. ASP.NET Core route matching ignores case by default.
        /// </summary>
        [Route("IgnoreEvaluation")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> IgnoreEvaluation([FromBody] ActionPostRequest actionPostRequest)
        {
            // The three names come from the POST body, as with the other ActionPostRequest
            // endpoints.
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(actionPostRequest.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.IgnoreEvaluation(actionPostRequest.ResourceName, actionPostRequest.CategoryName, actionPostRequest.ApplicationName, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// Pairs with the Clear all failed runs action. It takes only the three names and no extra
        /// data.
        /// </summary>
        [Route("clearallfailedworkflowruns")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> ClearAllFailedWorkflowRuns([FromBody] ActionPostRequest actionPostRequest)
        {
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(actionPostRequest.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.ClearAllFailedWorkflowRuns(actionPostRequest.ResourceName, actionPostRequest.CategoryName, actionPostRequest.ApplicationName, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }


        /// <summary>
        /// A GET that forwards the query names to the strategy's DiagnosticsSettings.
        /// </summary>
        [Route("diagnosticssettings")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> DiagnosticsSettings(string resourceName, string categoryName, string applicationName)
        {
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(categoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.DiagnosticsSettings(resourceName, categoryName, applicationName, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// Adds an identifier query value, passed to the strategy unchanged alongside the three
        /// names.
        /// </summary>
        [Route("gotoazureportal")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> GoToAzurePortal(string resourceName, string categoryName, string applicationName, string identifier)
        {
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(categoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.GoToAzurePortal(resourceName, categoryName, applicationName, identifier, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// This request type adds a Data payload, which the controller forwards without inspecting
        /// it.
        /// </summary>
        [Route("clearworkflowruns")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> ClearWorkflowRuns([FromBody] ActionPostRequestWithData actionPostRequestWithData)
        {
            // As with every WithData endpoint, the strategy comes from the body's CategoryName and
            // receives the body's Data as is.
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(actionPostRequestWithData.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.ClearWorkflowRuns(actionPostRequestWithData.ResourceName, actionPostRequestWithData.CategoryName, actionPostRequestWithData.ApplicationName, actionPostRequestWithData.Data, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// Forwards the body names and Data to DeleteDiagnosticsSettings and returns its status and
        /// DTO.
        /// </summary>
        [Route("deletediagnosticssettings")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> DeleteDiagnosticsSettings([FromBody] ActionPostRequestWithData actionPostRequestWithData)
        {
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(actionPostRequestWithData.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.DeleteDiagnosticsSettings(actionPostRequestWithData.ResourceName, actionPostRequestWithData.CategoryName, actionPostRequestWithData.ApplicationName, actionPostRequestWithData.Data, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// The generic save route. What Data must contain depends on the strategy the category
        /// picks.
        /// </summary>
        [Route("save")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] ActionPostRequestWithData actionPostRequestWithData)
        {
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(actionPostRequestWithData.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.Save(actionPostRequestWithData.ResourceName, actionPostRequestWithData.CategoryName, actionPostRequestWithData.ApplicationName, actionPostRequestWithData.Data, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// The route is resubmitWorkflowRuns although the method is named Resubmit. Clients must
        /// call the route string.
        /// </summary>
        [Route("resubmitWorkflowRuns")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> Resubmit([FromBody] ActionPostRequestWithData actionPostRequestWithData)
        {
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(actionPostRequestWithData.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.Resubmit(actionPostRequestWithData.ResourceName, actionPostRequestWithData.CategoryName, actionPostRequestWithData.ApplicationName, actionPostRequestWithData.Data, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// Forwards the body names and Data to CreateDiagnosticsSettings, with the same status and
        /// DTO passthrough.
        /// </summary>
        [Route("creatediagnosticssettings")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> CreateDiagnosticsSettings([FromBody] ActionPostRequestWithData actionPostRequestWithData)
        {
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(actionPostRequestWithData.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.CreateDiagnosticsSettings(actionPostRequestWithData.ResourceName, actionPostRequestWithData.CategoryName, actionPostRequestWithData.ApplicationName, actionPostRequestWithData.Data, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }

        /// <summary>
        /// Like the other WithData endpoints, no validation happens here. Data goes straight to the
        /// strategy's UpdateWorkflowRunDetails.
        /// </summary>
        [Route("updateWorkflowRunDetails")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> UpdateWorkflowRunDetails([FromBody] ActionPostRequestWithData actionPostRequestWithData)
        {
            var actionStrategy = _actionsStrategyFactory.CreateStrategy(actionPostRequestWithData.CategoryName, _settingsModel, _viewRenderService, _serviceScopeFactory);

            (ApiCollectionDto jsonCollectionDto, HttpStatusCode httpStatusCode) = await actionStrategy.UpdateWorkflowRunDetails(actionPostRequestWithData.ResourceName, actionPostRequestWithData.CategoryName, actionPostRequestWithData.ApplicationName, actionPostRequestWithData.Data, new Uri(HttpContext.Request.GetDisplayUrl()));

            return StatusCode((int)httpStatusCode, jsonCollectionDto);
        }
    }
}
