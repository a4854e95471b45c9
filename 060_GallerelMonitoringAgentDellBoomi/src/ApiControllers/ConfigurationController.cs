/*
 * Serves the agent's configuration over HTTP: reading it together with its schema, saving a new
 * one, and exporting it. A save passes three gates in order. First comes parsing and account
 * validation in BaseController, where only Error severity aborts. Next the duplicate checks of
 * IsValidConfiguration answer with a 400 that lists every duplicate found. Only then does the save
 * reach WriteTo. The reply to a save comes from calling Get, so it shows the settings as the
 * settings service reports them afterwards, and every read goes through
 * _settingsService.CurrentValue.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Helpers;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;
using Item = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item;

namespace Gallerel.MonitoringAgent.DellBoomi.App.ApiControllers
{
    [ApiController]
    [Authorize]
    public class ConfigurationController : BaseController
    {
        /// <summary>
        /// Hides the base class field of the same name. The constructor assigns this copy, and it
        /// is the one the actions here read.
        /// </summary>
        private readonly ISettingsService<SettingsModel> _settingsService;
        private readonly IViewRenderService _viewRenderService;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public ConfigurationController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService, IHttpContextAccessor httpContextAccessor, IHttpClientFactory httpClientFactory)
            : base(settingsService, viewRenderService, httpContextAccessor, httpClientFactory)
        {
            _settingsService = settingsService;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// GET method for configuration
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/configuration")]
        public async Task<ApiCollection> Get()
        {
            // Settings go out as a compact JSON string built through JObject, next to the schema
            // from RemoteConfigurationHelper, so the client receives both in one item.
            RemoteConfiguration remoteConfiguration = new RemoteConfiguration();
            var settings = _settingsService.CurrentValue;
            var settingsAsObject = JObject.FromObject(settings);
            remoteConfiguration.Settings = settingsAsObject.ToString(formatting: Formatting.None);
            remoteConfiguration.Schema = RemoteConfigurationHelper.GetSchema();

            var collection = new Collection()
            {
                Version = "1.0.4",
                Items = new List<Item>
                {
                    new Item
                    {
                        Data = remoteConfiguration
                    }
                }
            };
            // Task.FromResult only wraps the synchronously built collection; nothing here waits on
            // I/O.
            var apiCollection = await Task.FromResult(new ApiCollection()
            {
                Collection = collection
            });

            return apiCollection;
        }
        /// <summary>
        /// PUT method for configuration
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        [Route("api/configuration")]
        [Route("api/saveconfiguration")]
        public async Task<ApiCollection> SaveConfiguration([FromBody] string settings)
        {
            // Every exception in this block, including the one raised for Error severity, is
            // caught below and re-thrown as a new Exception that carries only the original
            // message.
            try
            {
                var settingsValidation = ValidateAndParseConfiguration(settings);

                if (!settingsValidation.IsValid)
                {
                    // Only Error severity stops the save. Warning, which is set when an account
                    // could not be reached, falls through to the default case, so a configuration
                    // with unreachable accounts is still checked for duplicates and written.
                    switch (settingsValidation.Severity)
                    {
                        case BoomiSettingsModelValidationSeverity.Error:
                            throw new Exception(settingsValidation.Message);
                        default:
                            break;
                    }
                }

                // Validate configuration for invalid settings with duplicates
                if (!IsValidConfiguration(settingsValidation.Settings, out List<Error> errors))
                {
                    // Return handled error as 400 Bad Request instead of 500
                    return Response_BadRequest(
                        "",
                        "Configuration error",
                        "The configuration contains errors and was not saved, update the configuration and retry save operation.",
                        errors);
                }

                // Written only after both validation steps pass. Reading back through Get makes
                // the response reflect what the settings service now returns, not the request
                // body.
                _settingsService.WriteTo(settingsValidation.Settings);
                var getSaved = await Get();
                return getSaved;
            }
            catch (Exception ex)
            {
                var message = string.Format("Error while saving configuration.Exceptio {0}", ex.Message);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// GET method for exporting the configuration
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/exportconfiguration")]
        public async Task<ApiCollection> ExportConfiguration([FromServices] IWebHostEnvironment webHostEnvironment)
        {
            // Unlike Get, this serializes the settings with JsonConvert directly and attaches no
            // schema, and the collection version comes from settings.Version rather than a fixed
            // string.
            try
            {
                var settings = _settingsService.CurrentValue;
                var settingsAsString = JsonConvert.SerializeObject(settings);


                var result = new ApiCollection()
                {
                    Collection = new Collection()
                    {
                        Version = settings.Version,
                        Items = new List<Item>(1)
                        {
                            new Item()
                            {
                                Data = settingsAsString
                            }
                        }
                    }
                };

                return await Task.FromResult(result);
            }
            catch (Exception e)
            {
                throw new Exception("Error while exporting the configuration. Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Validate configuration for invalid settings with duplicates
        /// </summary>
        /// <param name="settingsModel"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private bool IsValidConfiguration(SettingsModel settingsModel, out List<Error> errors)
        {
            // Collects every problem rather than stopping at the first, so the 400 response lists
            // them all. The result is true only when the list stays empty, and a null Boomies list
            // counts as empty.
            errors = new List<Error>();

            if (settingsModel.Boomies != null)
            {
                // Check for duplicate names (should be unique)
                // This check ensures each BoomiMonitoring entry has a unique name
                var duplicateBoomies = settingsModel.Boomies
                    .Where(b => !string.IsNullOrEmpty(b.Name))
                    .GroupBy(x => x.Name)
                    .Where(g => g.Count() > 1);

                // Entries with null or empty names are skipped, and names compare with default,
                // case-sensitive string equality, so "Prod" and "prod" count as different. However
                // many names are repeated, only one error is added.
                if (duplicateBoomies.Any())
                {
                    errors.Add(new Error()
                    {
                        Code = "INT-DUPLICATE-001",
                        Title = "Duplicate error",
                        Message = "Duplicates are not allowed. Make sure to use unique names for Boomi Integrations"
                    });
                }

                // Validate each BoomiMonitoring entry's child collections for duplicates
                foreach (var boomi in settingsModel.Boomies)
                {
                    // Check for duplicate BoomiProcessSpecific items
                    // Duplicate is identified by Name + AtomName + FolderFullPath
                    if (boomi.BoomiProcessSpecifics != null && boomi.BoomiProcessSpecifics.Any())
                    {
                        // Grouping on an anonymous type compares all three fields by value.
                        // Example: three entries that share Name, AtomName and FolderFullPath form
                        // one group with count 3 and give one error, not two. Entries that differ
                        // only in folder are not duplicates.
                        var duplicateProcesses = boomi.BoomiProcessSpecifics
                            .GroupBy(p => new { p.Name, p.AtomName, p.FolderFullPath })
                            .Where(g => g.Count() > 1)
                            .Select(g => g.Key)
                            .ToList();

                        if (duplicateProcesses.Any())
                        {
                            foreach (var duplicate in duplicateProcesses)
                            {
                                errors.Add(new Error()
                                {
                                    Code = "PROCESS-DUPLICATE-001",
                                    Title = "Duplicate Process Configuration",
                                    Message = $"Duplicate process configuration found in '{boomi.Name}': Process '{duplicate.Name}' @ Atom '{duplicate.AtomName}' in folder '{duplicate.FolderFullPath}'. Each process configuration must be unique."
                                });
                            }
                        }
                    }

                    // Check for duplicate BoomiCertificateSpecific items
                    // Duplicate is identified by Name + EnvironmentName
                    if (boomi.BoomiCertificateSpecifics != null && boomi.BoomiCertificateSpecifics.Any())
                    {
                        // Same rule with Name and EnvironmentName as the key, so two certificates
                        // with the same name in different environments pass.
                        var duplicateCertificates = boomi.BoomiCertificateSpecifics
                            .GroupBy(c => new { c.Name, c.EnvironmentName })
                            .Where(g => g.Count() > 1)
                            .Select(g => g.Key)
                            .ToList();

                        if (duplicateCertificates.Any())
                        {
                            foreach (var duplicate in duplicateCertificates)
                            {
                                errors.Add(new Error()
                                {
                                    Code = "CERTIFICATE-DUPLICATE-001",
                                    Title = "Duplicate Certificate Configuration",
                                    Message = $"Duplicate certificate configuration found in '{boomi.Name}': Certificate '{duplicate.Name}' @ Environment '{duplicate.EnvironmentName}'. Each certificate configuration must be unique."
                                });
                            }
                        }
                    }
                }
            }

            return errors.Count == 0;
        }


    }
}
