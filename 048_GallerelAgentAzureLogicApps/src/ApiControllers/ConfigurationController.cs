/*
 * Exposes the agent's settings through two authorized endpoints that return the same
 * Collection+JSON shape. The GET endpoint reads the settings bound for the current request and
 * hands them to GetApiCollection. The PUT endpoint takes the settings as a JSON string, passes
 * them through the protection service, writes them to Settings.json in the content root together
 * with a logging section, and answers with the saved model. GetApiCollection pairs the settings,
 * serialized as text, with the schema from the remote configuration service. Both endpoints
 * rethrow any failure as a plain Exception that carries only the original message.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.Core;
using Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;
using Collection = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection;

namespace Gallerel.Agent.AzureLogicApps.ApiControllers
{
    /// <summary>
    ///     Configuration
    /// </summary>
    [ApiController]
    [Authorize]
    public class ConfigurationController : ControllerBase
    {
        /// <summary>
        /// JsonSerializerOptions for indented output
        /// </summary>
        private readonly JsonSerializerOptions _jsonSerializerOptions =
            new()
            {
                WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                TypeInfoResolver = JsonContext.Default
            };

        /// <summary>
        /// Source of the schema placed beside the settings in every response.
        /// </summary>
        private readonly IRemoteConfigJsonService _remoteConfigJsonService;
        /// <summary>
        /// Applied to the saved model in a fixed order: Unprotect first, then Protect.
        /// </summary>
        private readonly ISettingsProtectionService<SettingsModel> _settingsProtectionService;

        /// <summary>
        ///     Consctructor
        /// </summary>
        /// <param name="remoteConfigJsonService"><see cref="IRemoteConfigJsonService" /></param>
        /// <param name="settingsProtectionService"><see cref="ISettingsProtectionService{TSettingsModel}" /></param>
        public ConfigurationController(IRemoteConfigJsonService remoteConfigJsonService, ISettingsProtectionService<SettingsModel> settingsProtectionService)
        {
            _remoteConfigJsonService = remoteConfigJsonService;
            _settingsProtectionService = settingsProtectionService;
        }

        /// <summary>
        ///     Gets the configuration.
        /// </summary>
        /// <param name="optionsSettingsModel">Settings.</param>
        /// <returns><see cref="Task" /></returns>
        [HttpGet]
        [Route("configuration")]
        public ApiCollection Get([FromServices] IOptionsSnapshot<SettingsModel> optionsSettingsModel)
        {
            // Any failure while reading or serializing the settings lands in the catch below.
            try
            {
                // Value holds the settings as bound for this request, so the response shows the
                // configuration as the host currently sees it.
                return GetApiCollection(optionsSettingsModel.Value);
            }
            catch (Exception ex)
            {
                // The new exception keeps only the text of the original, not its type or stack
                // trace.
                throw new Exception($"Error while reading the configuration. Exception: {ex.Message}");
            }
        }

        /// <summary>
        ///     Saves the configuration.
        /// </summary>
        /// <param name="settings">Settings.</param>
        /// <param name="webHostEnvironment">WebHostEnvironment</param>
        /// <returns><see cref="Task" /></returns>
        [HttpPut]
        [Route("saveconfiguration")]
        public async Task<ApiCollection> SaveConfiguration(
            [FromBody] string settings,
            [FromServices] IWebHostEnvironment webHostEnvironment)
        {
            try
            {
                // Uses default serializer options here, so property names must match the model's
                // names exactly, including case; malformed JSON throws a JsonException that the
                // catch wraps.
                var settingsModel = JsonSerializer.Deserialize<SettingsModel>(settings)!;

                // A body holding the JSON literal null deserializes to null, and this turns that
                // case into an ArgumentNullException.
                ArgumentNullException.ThrowIfNull(settingsModel, nameof(settingsModel));

                settingsModel = _settingsProtectionService.Unprotect(settingsModel!); // Unprotect to ensure we have the correct values
                settingsModel = _settingsProtectionService.Protect(settingsModel); // Protect when saving to file

                // The Gallerel log level is derived from the Debug flag, so the file holds both
                // the agent settings and the logging section. Debug true gives "Debug", and false
                // gives "Information".
                var settingsJsonModel = new SettingsJsonModel()
                {
                    AgentSettings = settingsModel,
                    Logging = new Logging()
                    {
                        LogLevel = new GallerelLogLevel()
                        {
                            Gallerel = settingsModel.Debug ? "Debug" : "Information"
                        }
                    }
                };

                // Indented output with relaxed escaping; the resolver is JsonContext.Default, so
                // the types written here need metadata from that context.
                var json = JsonSerializer.Serialize(settingsJsonModel, _jsonSerializerOptions);

                // Creates or overwrites Settings.json in the content root with the full document,
                // agent settings and logging section together.
                await System.IO.File.WriteAllTextAsync(Path.Combine(webHostEnvironment.ContentRootPath, "Settings.json"), json);

                // Returns the model as it was after Protect, in the same shape as the GET
                // response.
                return GetApiCollection(settingsModel);
            }
            catch (Exception ex)
            {
                // Deserialization, protection and file write errors all end up here with only
                // their message kept.
                throw new Exception($"Error while saving the configuration. Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds a Collection+JSON envelope with version "1.0.0" and a single item.
        /// </summary>
        private ApiCollection GetApiCollection(
            SettingsModel settingsModel)
        {
            return new ApiCollection()
            {
                Collection = new Collection()
                {
                    Version = "1.0.0",
                    Items = new List<Item>
                    {
                        new Item()
                        {
                            // The settings go out as one JSON string rather than a nested object,
                            // formatted with the same indented options as the saved file.
                            Data = new RemoteConfiguration()
                            {
                                // Serialize to json string because we wan't the settings to be protected
                                Settings = JsonSerializer.Serialize(settingsModel, _jsonSerializerOptions),
                                Schema = _remoteConfigJsonService.GetSchema()
                            }
                        }
                    }
                }
            };
        }
    }
}
