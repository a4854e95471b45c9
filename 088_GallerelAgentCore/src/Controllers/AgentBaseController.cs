using System.Net;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Agent.Core.Models;
using Gallerel.Agent.Core.Services;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Core.Controllers
{
    /// <summary>
    /// What the controllers of an agent on the older core share: its settings, the view renderer,
    /// who the agent is (host, environment, type, worker) and the reading and answering of actions.
    /// </summary>
    public abstract class AgentBaseController<T> : ControllerBase
    {
        protected ISettingsService<T> _settingsService;
        protected IViewRenderService _viewRenderService;
        protected IHttpContextAccessor _httpContextAccessor;

        protected AgentBaseController(ISettingsService<T> settingsService, IViewRenderService viewRenderService, string machineName, string environment, string agentType, Type workerType)
        {
            _settingsService = settingsService;
            _viewRenderService = viewRenderService;
            MachineName = machineName;
            Environment = environment;
            AgentType = agentType;
            WorkerType = workerType;
        }

        protected AgentBaseController(ISettingsService<T> settingsService, IViewRenderService viewRenderService, IHttpContextAccessor httpContextAccessor, string machineName, string environment, string agentType, Type workerType)
            : this(settingsService, viewRenderService, machineName, environment, agentType, workerType)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        protected string MachineName { get; }

        protected string Environment { get; }

        protected string AgentType { get; }

        /// <summary>
        /// The hosted service that reads the agent's sources.
        /// </summary>
        protected Type WorkerType { get; }

        /// <summary>
        /// The resource, category and application names of an action's body, URL-decoded.
        /// </summary>
        protected void RequestParametersFromBody(ActionPostRequest postRequest, out string resourceName, out string categoryName, out string applicationName)
        {
            ArgumentNullException.ThrowIfNull(postRequest);

            resourceName = WebUtility.UrlDecode(postRequest.ResourceName ?? string.Empty);
            categoryName = WebUtility.UrlDecode(postRequest.CategoryName ?? string.Empty);
            applicationName = WebUtility.UrlDecode(postRequest.ApplicationName ?? string.Empty);
        }

        /// <summary>
        /// A 200 answer with the collection.
        /// </summary>
        protected ApiCollection Response_Ok(Collection collection)
        {
            Response.StatusCode = StatusCodes.Status200OK;
            return new ApiCollection { Collection = collection };
        }

        /// <summary>
        /// A 500 answer carrying the error (and the errors behind it, when given).
        /// </summary>
        protected ApiCollection Response_InternalServerError(string code, string title, string message, List<Error> errors = null)
        {
            Response.StatusCode = StatusCodes.Status500InternalServerError;

            return new ApiCollection
            {
                Collection = new Collection
                {
                    Error = new Error { Code = code, Title = title, Message = message },
                    Items = errors?.Select(e => new Item { Data = e }).ToList() ?? []
                }
            };
        }

        /// <summary>
        /// Writes the settings as they now stand (changed in place by the action) to the settings
        /// file and answers with the action's result.
        /// </summary>
        protected ApiCollection SaveConfigurationToSettings(object responseData)
        {
            _settingsService.WriteTo(_settingsService.CurrentValue);

            return Response_Ok(new Collection { Items = [new Item { Data = responseData }] });
        }

        /// <summary>
        /// A 400 answer carrying the errors, in the agent's collection form.
        /// </summary>
        protected ApiCollection Response_BadRequest(string href, string title, string message, List<Error> errors)
        {
            Response.StatusCode = StatusCodes.Status400BadRequest;

            return new ApiCollection
            {
                Collection = new Collection
                {
                    Href = string.IsNullOrEmpty(href) ? null : new Uri(href, UriKind.RelativeOrAbsolute),
                    Error = new Error { Code = StatusCodes.Status400BadRequest.ToString(), Title = title, Message = message },
                    Items = errors.Select(e => new Item { Data = e }).ToList()
                }
            };
        }
    }
}
