/*
 * Serves HTTP endpoints that read, validate, save and export the agent's settings JSON file, which
 * sits under the web host's content root. Get and SaveConfiguration both read that file and pass
 * it through GetApiCollection. GetApiCollection sorts brokers and their node lists, stores the
 * parsed settings on the shared RemoteConfigJsonService, and returns the JSON text with a schema
 * and version. SaveConfiguration parses the request text, validates it (which also fills in
 * missing broker ids), saves it through the protected settings service, then re-reads the file to
 * build its reply. Export returns the raw file text without sorting, schema or any update to the
 * shared service.
 */
using System.Text.Json;
using System.Text.Encodings.Web;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.RabbitMQ.Services;

using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.RabbitMQ.Settings;

using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.Agent.Controllers
{
    /// <summary>
    /// Configuration Controller
    /// </summary>
    [ApiController]
    public class ConfigurationController : ControllerBase
    {
        private readonly ILogger<ConfigurationController> _logger;

        /// <summary>
        /// Shared with GetApiCollection, which overwrites its AgentSettingsModel on every load and
        /// asks it for the JSON schema.
        /// </summary>
        private readonly RemoteConfigJsonService _remoteConfigJsonService;

        /// <summary>
        /// Indented output, with relaxed escaping so non-ASCII and HTML-sensitive characters stay
        /// literal when sorted settings are re-serialized.
        /// </summary>
        private readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public ConfigurationController(ILogger<ConfigurationController> logger,
            RemoteConfigJsonService remoteConfigJsonService)
        {
            _logger = logger;
            _remoteConfigJsonService = remoteConfigJsonService;
        }

        /// <summary>
        /// Any failure, such as a missing settings file or malformed JSON, surfaces as a new
        /// Exception whose message embeds the cause's message.
        /// </summary>
        [HttpGet]
        [Route("configuration")]
        public ApiCollectionDto Get([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel, [FromServices] IWebHostEnvironment webHostEnvironment)
        {
            try 
            {
                var (agentSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);
                var apiCollectionDto = GetApiCollection(agentSettings, version);

                return apiCollectionDto;
            }
            catch(Exception ex)
            {
                throw new Exception("Error while reading the configuration. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// The body binds to a string, so the whole settings document arrives as JSON text and is
        /// parsed here rather than by model binding.
        /// </summary>
        [HttpPut]
        [Route("saveconfiguration")]
        public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration([FromBody] string settings, [FromServices] ISaveProtectedSettingsService saveSettingsService, [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel, [FromServices] IWebHostEnvironment webHostEnvironment)
        {
            try
            {  
                // Malformed text throws JsonException, and a literal null yields null, which the
                // next line turns into an ArgumentNullException; both end in the 500 branch below.
                var solutionSettingsDto = JsonSerializer.Deserialize<SettingsRoot>(settings)!;

                ArgumentNullException.ThrowIfNull(solutionSettingsDto, "agentSettings");

                // Validation must run before saving because it also assigns ConfigurationId to
                // brokers that lack one, so the saved object carries those ids.
                if (!ValidateSettingsBeforeSaving(solutionSettingsDto, out var errors2))
                {
                    var validationBadRequest = GetValidationBadRequest(errors2);
                    return validationBadRequest;
                }

                // After saving, the reply is built by re-reading the settings file from the
                // content root, not from the request object.
                await saveSettingsService.SaveAsync(solutionSettingsDto);

                (string agentSettings, string version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

                // Return the saved configuration
                var result = GetApiCollection(agentSettings, version);

                return Ok(result);
            }
            catch(Exception ex)
            {
                // Every exception here, including parse failures, is logged with full detail,
                // while the client only gets a generic 500 body with no items.
                _logger.LogError(ex, "Error while saving the configuration");

                ApiCollectionDto result = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Error = new ErrorDto
                        {
                            Code = "500",
                            Title = "Error while saving the configuration",
                            Message = "Please review the diagnostic file for additional information."
                        },
                        Items = []
                    }
                };

                return StatusCode(500, result);
            }
        }

        /// <summary>
        /// Unlike Get, the raw file text is returned as the item's Data, unsorted and without a
        /// schema, and the shared RemoteConfigJsonService is left untouched.
        /// </summary>
        [HttpGet]
        [Route("exportconfiguration")]
        public ApiCollectionDto ExportConfiguration([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel, [FromServices] IWebHostEnvironment webHostEnvironment)
        {
            try 
            {
                var (agentSettings, version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

                ApiCollectionDto apiCollectionDto = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Version = version,
                        Items =
                        [
                            new ()
                            {
                                Data = agentSettings
                            }
                        ]
                    }
                };

                return apiCollectionDto;
            }
            catch(Exception ex)
            {
                throw new Exception("Error while exporting the configuration. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first, and returns true only when the
        /// list is empty; errors is never null on return. Broker-name and ApiUri duplicates add at
        /// most one error each, while the per-broker checks can add one error per broker.
        /// </summary>
        public static bool ValidateSettingsBeforeSaving(SettingsRoot settings, [System.Diagnostics.CodeAnalysis.NotNullWhen(false)] out List<ErrorDto>? errors)
        {
            errors = new List<ErrorDto>();

            // With no brokers, nothing is checked at all, not even the global interval.
            if (settings?.Settings?.Monitoring?.Brokers == null || settings.Settings.Monitoring.Brokers.Count == 0)
            {
                return true;
            }

            var brokers = settings.Settings.Monitoring.Brokers;

            // This mutates the caller's brokers before any check runs, so ids are assigned even
            // when validation later fails.
            GenerateGuids(brokers);

            // 1) Duplicate broker Name (case-insensitive), ignore empty/null names
            var duplicateBrokerNames = brokers
                .Where(b => !string.IsNullOrEmpty(b.Name))
                .GroupBy(b => b.Name.ToLower())
                .Any(g => g.Count() > 1);

            // Brokers named "Main" and "main" fall into the same lowercase group and trigger this
            // error once, however many duplicate groups exist.
            if (duplicateBrokerNames)
            {
                errors.Add(new ErrorDto
                {
                    Code = "RMQ-001",
                    Title = "Duplicate error",
                    Message = "Duplicate Brokers (Name) are not allowed. Make sure to set unique names"
                });
            }

            // 2) Duplicate broker ApiUri (case-insensitive), ignore empty/null ApiUri
            var duplicateBrokerApiUris = brokers
                .Where(b => !string.IsNullOrEmpty(b.ApiUri))
                .GroupBy(b => b.ApiUri.ToLower())
                .Any(g => g.Count() > 1);

            if (duplicateBrokerApiUris)
            {
                errors.Add(new ErrorDto
                {
                    Code = "RMQ-005",
                    Title = "Duplicate error",
                    Message = "Duplicate Brokers (API Uri) are not allowed. Make sure to set unique API Uris"
                });
            }

            int interval = settings.Settings.Monitoring.IntervalInSeconds;
            // For example, an IntervalInSeconds of 30 adds RMQ-010.
            if (interval < 60)
            {
                errors.Add(new ErrorDto
                {
                    Code = "RMQ-010",
                    Title = "Invalid interval",
                    Message = "Global monitoring interval must be at least 60 seconds."
                });
            }

            // Now check arrays within each broker: specific disk, queue, memory
            foreach (var broker in brokers)
            {
                // 3) Duplicate Specific Disk Node Name within broker (case-sensitive)
                if (broker.SpecificFreeDisk != null && broker.SpecificFreeDisk.Count > 0)
                {
                    // Default string grouping is ordinal and case-sensitive, so "node1" and
                    // "Node1" are both accepted.
                    var duplicateDiskNames = broker.SpecificFreeDisk
                        .Where(d => !string.IsNullOrEmpty(d.Name))
                        .GroupBy(d => d.Name)
                        .Any(g => g.Count() > 1);

                    if (duplicateDiskNames)
                    {
                        errors.Add(new ErrorDto
                        {
                            Code = "RMQ-002",
                            Title = "Duplicate error",
                            Message = "Duplicate Node (Name) for Specific Disk is not allowed. Make sure to set unique names"
                        });
                    }
                }

                // 4) Duplicate Specific Queue Node Name within broker (case-sensitive, no casing mentioned)
                if (broker.SpecificQueues != null && broker.SpecificQueues.Count > 0)
                {
                    // The key pairs the queue name with its virtual host: "orders" in two
                    // different vhosts passes, but "orders" twice in the same vhost adds RMQ-003.
                    var duplicateQueues = broker.SpecificQueues
                        .Where(q => !string.IsNullOrEmpty(q.Name))
                                    .GroupBy(q => (q.Name, q.VirtualHostName))
                        .Any(g => g.Count() > 1);

                    if (duplicateQueues)
                    {
                        errors.Add(new ErrorDto
                        {
                            Code = "RMQ-003",
                            Title = "Duplicate error",
                            Message = "Duplicate Node (Name) for specific Queue is not allowed. Make sure to set unique names"
                        });
                    }
                }

                // 5) Duplicate Specific Memory Node Name within broker (probably case-sensitive too)
                if (broker.SpecificFreeMemory != null && broker.SpecificFreeMemory.Count > 0)
                {
                    // As with disks, names are compared ordinally and are case-sensitive.
                    var duplicateMemory = broker.SpecificFreeMemory
                        .Where(m => !string.IsNullOrEmpty(m.Name))
                        .GroupBy(m => m.Name)
                        .Any(g => g.Count() > 1);

                    if (duplicateMemory)
                    {
                        errors.Add(new ErrorDto
                        {
                            Code = "RMQ-004",
                            Title = "Duplicate error",
                            Message = "Duplicate Node (Name) for specific Memory is not allowed. Make sure to set unique names"
                        });
                    }
                }
            }

            // Check broker intervals are >= global interval
            foreach (var broker in brokers)
            {
                // A null broker interval means no override and is skipped. With a global interval
                // of 120, a broker at 90 adds RMQ-011 naming that broker. The comparison uses the
                // global value even when it already failed the 60-second check.
                if (broker.IntervalInSeconds is int brokerInterval && brokerInterval < interval)
                {
                    errors.Add(new ErrorDto
                    {
                        Code = "RMQ-011",
                        Title = "Invalid broker interval",
                        Message = $"Broker '{broker.Name}' IntervalInSeconds must be greater than or equal to the global monitoring interval ({interval} seconds)."
                    });
                }
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Only ids equal to Guid.Empty are replaced, so existing ids stay stable across repeated
        /// saves.
        /// </summary>
        public static void GenerateGuids(List<Gallerel.Agent.RabbitMQ.Settings.RabbitMqBrokerSettings> brokers)
        {
            // Set ConfigurationId for brokers that don't have one
            foreach (var broker in brokers.Where(broker => broker.ConfigurationId == Guid.Empty))
            {
                broker.ConfigurationId = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Each validation error becomes one item's Data, under a generic header with an empty
        /// code, and the result is sent as 400.
        /// </summary>
        private ActionResult<ApiCollectionDto> GetValidationBadRequest(List<ErrorDto>? errors)
        {
            ApiCollectionDto result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Error = new ErrorDto
                    {
                        Code = "",
                        Title = "Configuration Error",
                        Message = "The configuration contains errors and could not be saved. Please correct the configuration and try again."
                    },
                    Items = []
                }
            };

            foreach (var error in errors ?? [])
            {
                result.Collection.Items.Add(new ItemDto
                {
                    Data = error
                });
            }

            return BadRequest(result);
        }

        /// <summary>
        /// File.ReadAllText throws if the file is missing. The version comes from the options
        /// snapshot, which is evaluated per request.
        /// </summary>
        private (string agentSettings, string version) GetSettingsAndVersion(IOptionsSnapshot<VersionSettingsModel> versionModel, IWebHostEnvironment webHostEnvironment)
        {
            var path = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
            var agentSettings = System.IO.File.ReadAllText(path);

            var version = this.GetVersion(versionModel.Value);
            return (agentSettings, version);
        }

        private string GetVersion(VersionSettingsModel versionModel)
        {
            return versionModel.Version;
        }

        /// <summary>
        /// Re-serializes only when brokers exist; otherwise the original file text is returned
        /// unchanged. A literal null file gives a null settingsRoot, which sets the shared model to
        /// null.
        /// </summary>
        private ApiCollectionDto GetApiCollection(string agentSettings, string version)
        {
            var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(agentSettings)!;

            // Sort brokers by name before serializing (e.g. on load/export).
            // string.Compare uses culture-specific rules, which is risky if the UI is set to e.g. Swedish (sv-SE),
            // since some letters sort after Z there. StringComparer.OrdinalIgnoreCase gives stable case-insensitive A–Z.
            if (settingsRoot?.Settings?.Monitoring?.Brokers != null)
            {
                settingsRoot.Settings.Monitoring.Brokers.Sort((x, y) => StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name));

                foreach (var broker in settingsRoot.Settings.Monitoring.Brokers)
                {
                    // Node lists use string.Compare with ignoreCase false, a culture-sensitive,
                    // case-sensitive order, unlike the ordinal case-insensitive broker sort above.
                    broker.SpecificQueues?.Sort((x, y) => string.Compare(x.Name, y.Name, false));
                    broker.SpecificFreeDisk?.Sort((x, y) => string.Compare(x.Name, y.Name, false));
                    broker.SpecificFreeMemory?.Sort((x, y) => string.Compare(x.Name, y.Name, false));
                }

                // Re-serialize with sorted brokers
                agentSettings = JsonSerializer.Serialize(settingsRoot, _jsonSerializerOptions);
            }

            _remoteConfigJsonService.AgentSettingsModel = settingsRoot?.Settings;

            return new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Version = version,
                    Items =
                    [
                        new ()
                        {
                            // Settings holds the JSON as a string, either sorted or original, next
                            // to the schema the service supplies.
                            Data = new RemoteConfigurationDto
                            {
                                Settings = agentSettings,
                                Schema = _remoteConfigJsonService.GetSchema()
                            }
                        }
                    ]
                }
            };
        }
    }
}
