/*
 * Shared base for the agent's API controllers. It hands settings, view rendering, the machine
 * name, the environment and the hosted-service type to AgentBaseController, and adds helpers that
 * derived controllers call. ValidateAndParseConfiguration turns a JSON settings string into a
 * SettingsModel, then tries each configured account against the AtomSphere API through
 * BoomiService, and reports the outcome in one BoomiSettingsModelValidation object.
 * GenerateTemplateApiCollection renders a view for a model and packs both into a collection-JSON
 * response. The IHttpClientFactory given at construction is passed to every BoomiApiHelper built
 * during validation.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Gallerel.Agent.Core.Controllers;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Helpers;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using Gallerel.MonitoringAgent.DellBoomi.App.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.WorkerItems;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using LazyCache;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Gallerel.Libraries.Models.Generic;
using System.Net.Http;
using Item = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item;

namespace Gallerel.MonitoringAgent.DellBoomi.App.ApiControllers
{
    [Authorize]
    public class BaseController : AgentBaseController<SettingsModel>
    {

        /// <summary>
        /// Each controller instance creates its own CachingService in its constructor, so entries
        /// cached through this field are not shared between instances.
        /// </summary>
        internal readonly IAppCache _cache;
        private IViewRenderService _viewRenderService;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Static, so one logger is shared by every controller instance and every derived class.
        /// </summary>
        protected static readonly log4net.ILog _logger = LogManager.GetLogger("Gallerel Monitoring Agent - (BaseController)");

        /// <summary>
        /// Passed to the base constructor as the agent type for every instance.
        /// </summary>
        static string  agentType = "Boomi";
        /// <summary>
        /// Used when no IHttpContextAccessor is supplied. The machine name and the Environment of
        /// the current settings are read once here, at construction.
        /// </summary>
        public BaseController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService, IHttpClientFactory httpClientFactory)
            : base(settingsService, viewRenderService, System.Environment.MachineName, settingsService.CurrentValue.Environment, agentType, typeof(TimedHostedService))
        {
            _viewRenderService = viewRenderService;
            _settingsService = settingsService;
            _cache = new CachingService();
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Chains to the three-argument constructor with a null IHttpClientFactory, and every
        /// BoomiApiHelper built by ValidateBoomiAccount then receives that null.
        /// </summary>
        public BaseController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService)
            : this(settingsService, viewRenderService, (IHttpClientFactory)null)
        {
        }

        public BaseController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService, IHttpContextAccessor httpContextAccessor, IHttpClientFactory httpClientFactory)
            : base(settingsService, viewRenderService, httpContextAccessor, System.Environment.MachineName, settingsService.CurrentValue.Environment, agentType, typeof(TimedHostedService))
        {
            _viewRenderService = viewRenderService;
            _settingsService = settingsService;
            _httpContextAccessor = httpContextAccessor;
            _cache = new CachingService();
            _httpClientFactory = httpClientFactory;
        }


        /// <summary>
        /// Parses first and validates accounts second. A string that Json.NET cannot deserialize
        /// returns at once with Error severity, which SaveConfiguration turns into a thrown
        /// exception, so the account checks never run on unparsable input.
        /// </summary>
        internal BoomiSettingsModelValidation<SettingsModel> ValidateAndParseConfiguration(string settings)
        {
            _logger.Debug("ValidateAndParseConfiguration...");
            var settingsValidation = new BoomiSettingsModelValidation<SettingsModel>();

            try
            {
                settingsValidation.Settings = JsonConvert.DeserializeObject<SettingsModel>(settings);
            }
            catch
            {
                _logger.Error("ValidateAndParseConfiguration. Failed to validate configuration");
                settingsValidation.IsValid = false;
                settingsValidation.Severity = BoomiSettingsModelValidationSeverity.Error;
                settingsValidation.Message = "Correct the configuration to be able to save";
                return settingsValidation;
            }

            settingsValidation = ValidateBoomiAccount(settingsValidation);
            return settingsValidation;
        }

        /// <summary>
        /// Builds one BoomiService per configured account and calls ValidateAccount on it. A failed
        /// account sets Warning severity rather than Error, so SaveConfiguration still saves. An
        /// exception raised anywhere in the loop is logged, and the object is returned with
        /// whatever the earlier passes set.
        /// </summary>
        private BoomiSettingsModelValidation<SettingsModel> ValidateBoomiAccount(BoomiSettingsModelValidation<SettingsModel> validationObject)
        {
            _logger.Debug("ValidateBoomiAccount");

            try
            {
                // Once any account fails, IsValid stays false for the remaining passes, so after the
                // loop it reflects every account. The warning message of a failed account stays in place.
                bool anyAccountFailed = false;
                foreach (var boomiObject in validationObject.Settings.Boomies)
                {
                    BoomiService boomiService = null;

                    // Both branches pass the same Username and PasswordToken; the flag only
                    // chooses token or user authentication.
                    if (boomiObject.UseTokenAuthentication)
                    {
                        boomiService = new BoomiService(
                            new BoomiApiHelper(
                                boomiObject.AccountId, 
                                new BoomiTokenAuthentication(boomiObject.Username, boomiObject.PasswordToken),
                                boomiObject.MaxLookbackTime,
                                _httpClientFactory)
                            );
                    } else
                    {
                        boomiService = new BoomiService(
                            new BoomiApiHelper(
                                boomiObject.AccountId,
                                new BoomiUserAuthentication(boomiObject.Username, boomiObject.PasswordToken),
                                boomiObject.MaxLookbackTime,
                                _httpClientFactory)
                            );
                    }

                    // ValidateAccount sits left of && so it still runs for every account after a
                    // failure. Example with accounts A ok, B failing and C ok: A gives true, B
                    // gives false, and C gives true && !true = false.
                    validationObject.IsValid = boomiService.ValidateAccount() && !anyAccountFailed;
                    anyAccountFailed = !validationObject.IsValid;

                    if (!validationObject.IsValid)
                    {
                        validationObject.Message = "Could not connect to AtomSphere API";
                        validationObject.Severity = BoomiSettingsModelValidationSeverity.Warning;
                    }
                }
            }
            catch
            {
                _logger.Error("ValidateBoomiAccount. Failed to validate Boomi Account");
            }

            return validationObject;
        }

        /// <summary>
        /// The model is returned twice: as the data of the single item, and, rendered through the
        /// named view, as the only entry of Template.data.
        /// </summary>
        internal async Task<ApiCollection> GenerateTemplateApiCollection(string template, object model)
        {
            _logger.Debug("Generate Template");

            var collection = new Collection
            {
                Version = "1.0.0",
                Items = new List<Item>
                    {
                    new Item
                    {
                        Data = model
                    }
                }
            };

            var renderedView = await _viewRenderService.RenderToStringAsync(template, model);
            var viewHtml = renderedView;
            var templateArray = new List<object> { viewHtml };


            collection.Template = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Template()
            {
                data = templateArray
            };
            var apiCollection = new ApiCollection()
            {
                Collection = collection
            };
            return apiCollection;
        }



    }
}
