/*
 * Exposes HTTP actions for configured log-file monitors and the agent's AI diagnostics, and fills
 * view models for edit and error-report screens reached through the generated base controller.
 * Most actions follow one path: resolve the application name to an id with GetApplicationId,
 * choose the LogFiles list for the ContentFile category or the LogFileEvents list otherwise, and
 * find the entry by resource name and application id in the current agent settings snapshot. File
 * listing, download, deletion and error details are handed to LfpServiceHelper. Write actions
 * change the settings object in memory and then persist it through ISaveProtectedSettingsService.
 * Responses are wrapped in ApiCollectionDto with a single item and, where needed, named templates.
 */
using Flurl;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Helpers;
using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Agent.LogFileParser.Services;
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Agent.LogFileParser.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.SourceGenerators.ActionControllerBase;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.LogFileParser.Controllers
{
    /// <summary>
    /// Handles generic actions related to log file monitoring, providing functionality to clear errors,  show log files, download files, view error reports, and manage AI diagnostics.
    /// </summary>
    /// <remarks>The <c>ActionsController</c> class provides a set of API endpoints for managing log file
    /// monitoring and diagnostics. It supports operations such as: <list type="bullet"> <item> <description>Clearing log errors
    /// based on resource configuration and applying the clear date.</description> </item> <item> <description>Retrieving the list of monitored log files.</description> </item> <item> <description>Downloading log files, either individually or
    /// as a zip archive.</description> </item> <item> <description>Viewing detailed error reports for monitored resources, including pagination support.</description></item> <item> <description>Managing AI diagnostics, such as clearing error states or retrieving diagnostic details.</description> </item> </list>
    /// The class is designed to integrate with ASP.NET Core's routing and MVC framework and
    /// relies on dependency injection for services such as logging, configuration, and diagnostics retrieval.</remarks>
    [ApiController]
    public class ActionsController : ActionsControllerGenerated
    {
        /// <summary>
        /// AI Diagnostics service is used to get diagnostic results for the resources.
        /// </summary>
        private readonly AIDiagnosticsResult _aIDiagnosticsResult;
        /// <summary>
        /// Taken from the options snapshot once, in the constructor; ClearAiDiagnostics changes
        /// ClearTime on this same instance and saves it, and the details view reads it for
        /// configuration checks and the scan interval.
        /// </summary>
        private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
        /// <summary>
        /// Service for category type operations.
        /// </summary>
        private readonly CategoryTypeService _categoryTypes;

        /// <summary>
        /// Agent settings.
        /// </summary>
        private IOptionsSnapshot<AgentSettingsModel> _agentSettings;
        /// <summary>
        /// Helper methods for Log File.
        /// </summary>        
        public readonly LfpServiceHelper _lfpServiceHelper;
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionsController"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="categoryTypes">Service for category type operations.</param>
        /// <param name="aiDiagnosticsSettingsModelOptions">The AI diagnostics settings.</param>
        /// <param name="agentSettings">The agent settings.</param>
        /// <param name="aIDiagnosticsResult">The current AI diagnostics result.</param>
        /// <param name="lfpServiceHelper">Helper methods for Log File.</param>
        public ActionsController(
            ILogger<ActionsController> logger,
            CategoryTypeService categoryTypes,
            IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
            IOptionsSnapshot<AgentSettingsModel> agentSettings,
            AIDiagnosticsResult aIDiagnosticsResult,
            LfpServiceHelper lfpServiceHelper) : base(logger)
        {
            _aIDiagnosticsResult = aIDiagnosticsResult;
            // Only the AI settings are unwrapped here; the agent settings stay as the snapshot and
            // every action reads _agentSettings.Value at use time, so edits made by one action are
            // saved from the same object they were read from.
            _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
            _categoryTypes = categoryTypes;
            _agentSettings = agentSettings;
            _lfpServiceHelper = lfpServiceHelper;
        }

        /// <summary>
        /// Starts from the attribute-based actions of the generated base and appends ClearErrors
        /// and ShowLogFiles only when categoryName matches LogFileEvent or ContentFile ignoring
        /// case; for any other category, including the default empty string, the base list is
        /// returned unchanged.
        /// </summary>
        protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
        {
            // Get base actions from attributes
            var actions = base.GetActions(categoryName).ToList();

            // Add controller-specific actions if needed
            // Standard field definitions
            var StandardResourceNameField = new FieldDto()
            {
                Name = "resourceName",
                FieldType = FieldTypeDto.Input,
                Description = "Name of the resource"
            };

            // The field descriptors are built once per call and the same instances are placed in
            // both actions' Fields arrays, so changing one descriptor after this point would show
            // up in both actions.
            var standardCategoryNameField = new FieldDto()
            {
                Name = "categoryName",
                FieldType = FieldTypeDto.Input,
                Description = "Name of the category"
            };

            var standardApplicationNameField = new FieldDto()
            {
                Name = "applicationName",
                FieldType = FieldTypeDto.Input,
                Description = "Name of the application"
            };

            var standardPageField = new FieldDto()
            {
                Name = "page",
                FieldType = FieldTypeDto.Number,
                Description = "Page to show"
            };

            // Both LogfileEvents and ContentFile have common actions
            if (string.Compare(categoryName, CategoryTypeService.LogFileEvent.Name, StringComparison.OrdinalIgnoreCase) == 0
            || string.Compare(categoryName, CategoryTypeService.ContentFile.Name, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The ActionId is a fixed literal, so this action keeps the same identifier on
                // every call; Name matches the ClearErrors endpoint and its template name, and
                // Method must stay POST to match its HttpPost route.
                actions.Add(new Gallerel.Libraries.Agent.Dtos.Mustache.ActionDto()
                {
                    ActionId = Guid.Parse("32F39612-EEC8-44C5-A0C9-6C766C9531A1"),
                    Name = "ClearErrors",
                    DisplayName = "Clear error(s)",
                    Description = "Clear errors (ignore entries according to the current Monitoring configuration)",
                    Method = "POST",
                    Fields = [StandardResourceNameField, standardCategoryNameField, standardApplicationNameField]
                });

                // Same three fields as ClearErrors, exposed as GET to match the showlogfiles
                // route, which also takes a page query value that is not part of these fields and
                // defaults to 1 when missing or not positive.
                actions.Add(new Gallerel.Libraries.Agent.Dtos.Mustache.ActionDto()
                {
                    ActionId = Guid.Parse("32F39612-EEC8-44C5-A0C9-694084AF09DB"),
                    Name = "ShowLogFiles",
                    DisplayName = "Show log file(s)",
                    Description = "Show a list of log files included in the Monitoring",
                    Method = "GET",
                    Fields = [StandardResourceNameField, standardCategoryNameField, standardApplicationNameField]
                });
            }

            return actions;
        }

        /// <summary>
        /// Runs synchronously and wraps the edit model in a completed task, so any exception from
        /// GetEditAction is logged and rethrown directly from this call instead of being stored in
        /// the returned task.
        /// </summary>
        protected override Task<object> GetLogFileEventsEditViewModelAsync(string resourceName, string applicationName)
        {
            try
            {
                // Get the discovered file based on the provided rowkey and return the edit model
                return Task.FromResult(GetEditAction(resourceName, applicationName, CategoryTypeService.LogFileEvent.Name));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetLogFileEventEditViewModelAsync for {Name}", resourceName);
                // Rethrowing keeps the original stack trace; the caller decides how the error is
                // reported.
                throw;
            }
        }

        /// <summary>
        /// Sets the clear date on a monitor so older entries are ignored, then saves the settings;
        /// there is no try/catch here, so lookup, parse or save failures propagate to the
        /// framework.
        /// </summary>
        [HttpPost]
        [Route("clearerrors")]
        public async Task<IActionResult> ClearErrors(
        [FromBody] ActionPostRequestDto data,
        [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            // Without a date in the request, the clear point is the moment the request is handled,
            // in UTC.
            var now = DateTimeOffset.UtcNow;

            // Support for setting async.
            if (!string.IsNullOrWhiteSpace(data.Data))
            {
                // The first two characters of Data are skipped before parsing; Data shorter than
                // two characters makes Substring throw, and text that still does not parse raises
                // an exception rather than falling back to now.
                var converted = DateTimeOffset.TryParse(data.Data.Substring(2), out var converted_date);
                if (!converted)
                {
                    throw new Exception($"The date time is invalid: {data}");
                }

                now = converted_date;
            }

            LogFileBase? fileConfiguration;
            ApiCollectionDto apiCollectionDto;

            // Application names are matched ignoring case; an unknown name stops the action before
            // any settings are touched.
            var appId = GetApplicationId(data.ApplicationName)
                ?? throw new ArgumentException($"Application '{data.ApplicationName}' not found.");

            // Only an exact ordinal match on the ContentFile name selects LogFiles; every other
            // category value, including misspelled ones, falls through to LogFileEvents.
            if (data.CategoryName == CategoryTypeService.ContentFile.Name)
            {
                fileConfiguration = _agentSettings.Value.Monitoring.LogFiles.FirstOrDefault(ws => ws.Name == data.ResourceName && ws.ApplicationId == appId)
                    ?? throw new NullReferenceException($"Log file '{data.ResourceName}' not found.");
            }
            else
            {
                fileConfiguration = _agentSettings.Value.Monitoring.LogFileEvents.FirstOrDefault(ws => ws.Name == data.ResourceName && ws.ApplicationId == appId)
                    ?? throw new NullReferenceException($"Log file event '{data.ResourceName}' not found.");
            }

            // The stored value is converted to UTC and written with seven fractional digits and a
            // literal Z, so an input carrying a local offset is saved as the equivalent UTC
            // instant.
            fileConfiguration.ClearDateTime = now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ");

            // Saves the whole agent settings object, not just this monitor, so any other in-memory
            // change on the same snapshot is persisted too.
            await saveProtectedSettingsService.SaveAsync(_agentSettings.Value).ConfigureAwait(false);

            // The message shows now in its own offset, which may differ from the UTC value saved
            // just above when the request supplied a date with an offset.
            apiCollectionDto = GetApiCollection(new { Message = $"The monitoring agent now ignores errors before '{now}'." });
            apiCollectionDto.Collection.Template = GetTemplates([nameof(ClearErrors)]);

            return Ok(apiCollectionDto);
        }

        /// <summary>
        /// Returns one page of the files a monitor covers, as a single collection item rendered
        /// with the shared scripts template plus the ShowLogFiles template; every exception inside
        /// is turned into a 500 response carrying its message.
        /// </summary>
        [HttpGet]
        [Route("showlogfiles")]
        public async Task<IActionResult> ShowLogFiles(
        [FromQuery] string resourceName,
        [FromQuery] string categoryName,
        [FromQuery] string applicationName,
        [FromQuery] int page)
        {
            var result = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto();

            try
            {
                // Zero or negative pages are treated as the first page, so a missing page query
                // value, which binds as 0, shows page 1.
                if (page <= 0)
                {
                    page = 1;
                }

                var appId = GetApplicationId(applicationName)
                    ?? throw new ArgumentException($"Application '{applicationName}' not found.");

                LogFileBase? fileConfiguration;
                if (categoryName == CategoryTypeService.ContentFile.Name)
                {
                    fileConfiguration = _agentSettings.Value.Monitoring.LogFiles
                        .FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId)
                        ?? throw new NullReferenceException($"Log file '{resourceName}' not found.");
                }
                else
                {
                    fileConfiguration = _agentSettings.Value.Monitoring.LogFileEvents
                        .FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId)
                        ?? throw new NullReferenceException($"Log file event '{resourceName}' not found.");
                }
                // Use the helper to list the log files
                var logFiles = _lfpServiceHelper.GetLogFiles(fileConfiguration, applicationName, categoryName, resourceName, 25, page, (categoryName == CategoryTypeService.ContentFile.Name) ? ((LogFile)fileConfiguration).IsDateMatch : true);

                // The listing call above asks for 25 entries per page and, for ContentFile, passes
                // the monitor's IsDateMatch flag, relying on LogFiles entries being LogFile
                // instances for the cast; LogFileEvents always pass true.
                if (logFiles == null)
                {
                    var errorsd = $"Failed to perform action 'Show log file(s)' for Resource '{resourceName}'.\r\n{"ShowLogFilesViewModel is null"}\r\n";
                    return BadRequest(new { error = "400", error_group = "Exception", error_details = errorsd });
                }

                // The request's names are copied onto the view model so the rendered page can
                // build follow-up links such as downloads for the same monitor.
                logFiles.ApplicationName = applicationName;
                logFiles.CategoryType = categoryName;

                // The page model is the only item in the collection; Href and Version are left
                // unset here, unlike responses built by GetApiCollection.
                result.Collection = new Gallerel.Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>
                 {
                     new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto
                     {
                         Data = logFiles
                     }
                 }
                };

                // Templates are listed in order, with the common scripts first and the page
                // template named after this action.
                result.Collection.Template = GetTemplates(["_CommonScripts", nameof(ShowLogFiles)]);

                return Ok(result);
            }
            catch (Exception ex)
            {
                // Unknown applications and missing monitors both surface here as 500 responses,
                // because they are raised as exceptions inside the try block.
                var errors = $"Failed to perform action 'Show log file(s)' for Resource '{resourceName}'.\r\n{ex.Message}\r\n";
                return StatusCode(500, new
                {
                    error_group = "Exception",
                    error_details = errors
                });
            }
        }

        /// <summary>
        /// Returns a single file of a monitor, chosen by identifier, inside the standard collection
        /// wrapper; lookup failures are raised as exceptions and reported as 500 with the resource
        /// name.
        /// </summary>
        [HttpGet]
        [Route("DownloadLogFile")]
        public async Task<IActionResult> DownloadLogFile(
        [FromQuery] string applicationName,
        [FromQuery] string resourceName,
        [FromQuery] string categoryName,
        [FromQuery] string identifier)
        {
            try
            {
                var appId = GetApplicationId(applicationName)
                    ?? throw new ArgumentException($"Application '{applicationName}' not found.");

                LogFileBase? fileConfiguration;
                if (categoryName == CategoryTypeService.ContentFile.Name)
                {
                    fileConfiguration = _agentSettings.Value.Monitoring.LogFiles
                        .FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId)
                        ?? throw new NullReferenceException($"Log file '{resourceName}' not found.");
                }
                else
                {
                    fileConfiguration = _agentSettings.Value.Monitoring.LogFileEvents
                        .FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId)
                        ?? throw new NullReferenceException($"Log file event '{resourceName}' not found.");
                }

                if (fileConfiguration == null)
                {
                    return BadRequest(new { Error = $"Configuration for '{resourceName}' not found" });
                }

                // How identifier maps to a file is left to the helper; this action only passes it
                // through together with the monitor's configuration.
                var transfer = _lfpServiceHelper.GetFile(fileConfiguration, identifier);

                // A missing transfer and a transfer without content are both reported as 404.
                if (transfer == null || transfer.Content == null)
                {
                    return NotFound(new { Error = "No file found" });
                }

                // The transfer object itself becomes the collection item, so the client reads the
                // file content from the item data.
                var result = GetApiCollection(transfer);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new
                {
                    error_group = "Exception",
                    error_details = $"There is a problem to download the file for Resource '{resourceName}'.\r\n{ex.Message}\r\n "
                });
            }
        }

        /// <summary>
        /// Same lookup as DownloadLogFile, but the helper packs every file of the monitor into one
        /// zip transfer; the identifier query value is accepted but not passed on.
        /// </summary>
        [HttpGet]
        [Route("DownloadAllLogFiles")]
        public async Task<IActionResult> DownloadAllLogFiles(
                [FromQuery] string applicationName,
                [FromQuery] string resourceName,
                [FromQuery] string categoryName,
                [FromQuery] string identifier)
        {
            try
            {
                var appId = GetApplicationId(applicationName)
                    ?? throw new ArgumentException($"Application '{applicationName}' not found.");

                LogFileBase? fileConfiguration;
                if (categoryName == CategoryTypeService.ContentFile.Name)
                {
                    fileConfiguration = _agentSettings.Value.Monitoring.LogFiles
                        .FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId)
                        ?? throw new NullReferenceException($"Log file '{resourceName}' not found.");
                }
                else
                {
                    fileConfiguration = _agentSettings.Value.Monitoring.LogFileEvents
                        .FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId)
                        ?? throw new NullReferenceException($"Log file event '{resourceName}' not found.");
                }

                if (fileConfiguration == null)
                {
                    return BadRequest(new { Error = $"Configuration for '{resourceName}' not found" });
                }

                // The zip is built from the monitor configuration alone, so the result covers
                // whatever files the helper finds for that configuration.
                var transfer = _lfpServiceHelper.GetAllFilesAsZip(fileConfiguration);

                if (transfer == null || transfer.Content == null)
                {
                    return NotFound(new { Error = "No files found" });
                }

                var result = GetApiCollection(transfer);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new
                {
                    error_group = "Exception",
                    error_details = $"There is a problem to download all the files for Resource '{resourceName}'.\r\n{ex.Message}\r\n "
                });
            }
        }

        /// <summary>
        /// Mirror of the LogFileEvents edit model, but GetEditAction reads LogFiles and marks the
        /// model read-only with file-related fields shown.
        /// </summary>
        protected override Task<object> GetContentFileEditViewModelAsync(string resourceName, string applicationName)
        {
            try
            {
                // Get the discovered file based on the provided rowkey and return the edit model
                return Task.FromResult(GetEditAction(resourceName, applicationName, CategoryTypeService.ContentFile.Name));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetLogFileEventEditViewModelAsync for {Name}", resourceName);
                throw;
            }
        }

        /// <summary>
        /// Builds the ContentFile error report for one page; a null resource name, an unknown
        /// application or a missing monitor all throw instead of returning null.
        /// </summary>
        protected override Task<object?> GetContentFileShowErrorReportViewModelAsync(string resourceName, string applicationName, ContentFilePaginationParameters paginationparameters)
        {
            ArgumentNullException.ThrowIfNull(resourceName, nameof(resourceName));

            // Page values of zero or below become 1; NumberOfItems is passed through unchecked.
            var page = paginationparameters.Page <= 0 ? 1 : paginationparameters.Page;

            var appId = GetApplicationId(applicationName)
                ?? throw new ArgumentException($"Application '{applicationName}' not found.");

            // Guards against stored application ids of zero or below, which GetApplicationId can
            // return because it only checks for a missing name.
            if (appId <= 0)
                throw new ArgumentOutOfRangeException(nameof(appId), "ApplicationId must be greater than zero.");

            var fileConfiguration = _agentSettings.Value.Monitoring.LogFiles
                .FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId)
                ?? throw new NullReferenceException($"Log file '{resourceName}' not found.");

            if (fileConfiguration == null)
            {
                throw new Exception($"There is a problem to match configuration '{resourceName}', it may recently changed its name or has been removed. Close the window and check if the Resource exist with a new name; otherwise, contact the System Administrator for further troubleshooting.");
            }

            // Argument order here is configuration, category, item count, page, application name,
            // which differs from GetDetails_LogFileEvent below, so the two calls cannot be swapped
            // by copying.
            var errorDetails = _lfpServiceHelper.GetDetails_ContentLogFile(fileConfiguration, CategoryTypeService.ContentFile.Name, paginationparameters.NumberOfItems, page, applicationName);

            return Task.FromResult((object?)errorDetails);
        }

        /// <summary>
        /// Same flow as the ContentFile report, with an extra null check on applicationName and the
        /// lookup made in LogFileEvents.
        /// </summary>
        protected override Task<object?> GetLogFileEventsShowErrorReportViewModelAsync(string resourceName, string applicationName, LogFileEventsPaginationParameters paginationparameters)
        {
            ArgumentNullException.ThrowIfNull(resourceName, nameof(resourceName));

            ArgumentNullException.ThrowIfNull(applicationName, nameof(applicationName));

            var page = paginationparameters.Page <= 0 ? 1 : paginationparameters.Page;

            var appId = GetApplicationId(applicationName)
                    ?? throw new ArgumentException($"Application '{applicationName}' not found.");

            if (appId <= 0)
                throw new ArgumentOutOfRangeException(nameof(appId), "ApplicationId must be greater than zero.");

            var fileConfiguration = _agentSettings.Value.Monitoring.LogFileEvents.FirstOrDefault(ws => (ws.Name == resourceName) && (ws.ApplicationId == appId))
                ?? throw new NullReferenceException($"Log file '{resourceName}' not found.");

            if (fileConfiguration == null)
            {
                throw new Exception($"There is a problem to match configuration '{resourceName}', it may recently changed its name or has been removed. Close the window and check if the Resource exist with a new name; otherwise, contact the System Administrator for further troubleshooting.");
            }

            // Order for this helper is configuration, application name, category, item count,
            // page.
            var errorDetails = _lfpServiceHelper.GetDetails_LogFileEvent(fileConfiguration, applicationName, CategoryTypeService.LogFileEvent.Name, paginationparameters.NumberOfItems, page);

            return Task.FromResult((object?)errorDetails);
        }

        /// <summary>
        /// Updates description, warning and error time spans and the optional clear date of one
        /// monitor from a JSON body, then saves the settings; any failure, including parse errors,
        /// is logged and returned as a 500 with the message.
        /// </summary>
        [HttpPost]
        [Route("SaveFileConfig")]
        public async Task<IActionResult> SaveFileConfig(
        [FromBody] ActionPostRequestDto data,
        [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(data, nameof(data));
                ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

                // Only nulls are rejected; empty names pass and later fail to match a monitor,
                // which returns 404.
                ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

                // Case-insensitive property names and numbers sent as strings let the client post
                // form values without exact casing or types.
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    NumberHandling = JsonNumberHandling.AllowReadingFromString
                };

                // A body that deserializes to JSON null is rejected here; malformed JSON throws
                // from the serializer and ends in the catch block.
                var parsed = JsonSerializer.Deserialize<FileThresholds>(data.Data, options)
                    ?? throw new ArgumentException("Invalid data format", nameof(data));

                // 1. Identify the application ID first
                var appId = _agentSettings.Value.Monitoring.Applications
                        .FirstOrDefault(a => string.Equals(a.Name, data.ApplicationName, StringComparison.OrdinalIgnoreCase))?.ApplicationId;

                // 2. Then use that ID to find the specific file configuration in settings
                LogFileBase? fileConfiguration;

                // Lookups in this action use FirstOrDefault without throwing, so a missing monitor
                // or unknown application leads to the 404 below instead of a 500.
                if (data.CategoryName == CategoryTypeService.ContentFile.Name)
                {
                    fileConfiguration = _agentSettings.Value.Monitoring.LogFiles.FirstOrDefault(ws => ws.Name == data.ResourceName && ws.ApplicationId == appId);
                }
                else
                {
                    fileConfiguration = _agentSettings.Value.Monitoring.LogFileEvents.FirstOrDefault(ws => ws.Name == data.ResourceName && ws.ApplicationId == appId);
                }

                // Nothing has been changed yet at this point, so a 404 leaves the settings
                // untouched.
                if (fileConfiguration == null)
                {
                    return NotFound($"Log File data not found for '{data.ResourceName}'");
                }

                fileConfiguration.Description = parsed.Description;
                // Parsing and reformatting normalizes the stored time spans to the standard
                // TimeSpan text; a null or unparseable value throws before anything is saved,
                // although the description set on the line above has already been changed in
                // memory.
                fileConfiguration.WarningTimeSpan = TimeSpan.Parse(parsed.WarningTimeSpan).ToString();
                fileConfiguration.ErrorTimeSpan = TimeSpan.Parse(parsed.ErrorTimeSpan).ToString();

                // This is an optional action server/service side.
                if (!string.IsNullOrWhiteSpace(parsed.ClearDateTime))
                {
                    // Check if its a valid DateTime, if not throw an exception
                    if (DateTime.TryParse(parsed.ClearDateTime, out var dt))
                    {
                        // The value is only checked for being parseable and is stored exactly as
                        // sent, unlike ClearErrors, which writes a normalized UTC form.
                        fileConfiguration.ClearDateTime = parsed.ClearDateTime;
                    }
                    else
                    {
                        throw new Exception($"The date time ({parsed.ClearDateTime}), is not in a valid date time format.");
                    }
                }
                else
                {
                    // A blank or missing clear date removes any earlier clear date from the
                    // monitor.
                    fileConfiguration.ClearDateTime = null;
                }

                // Persists all agent settings; the response then echoes the updated monitor
                // configuration through GetApiCollection.
                await saveProtectedSettingsService.SaveAsync(_agentSettings.Value);

                return Ok(GetApiCollection(fileConfiguration));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving log file  configuration");
                // The body of the 500 response is a plain string, not the error object shape used
                // by the other actions.
                return StatusCode(500, $"Failed to save log file parse configuration: {ex.Message}");
            }
        }

        /// <summary>
        /// Deletes one file belonging to a monitor, where Data carries the URL-encoded file path;
        /// the path must resolve inside the monitor's folder before deletion is attempted.
        /// </summary>
        [HttpPost]
        [Route("DeleteAction")]
        public async Task<IActionResult> DeleteAction([FromBody] ActionPostRequestDto requestData)
        {
            var apiCollectionDto = new ApiCollectionDto();

            // Resource, category and application names pass through the helper before any lookup,
            // so the lookups below use its returned values, not the raw request fields.
            var (resourceName, categoryName, applicationName) = _lfpServiceHelper.StandardUrlEncoded(requestData.ResourceName, requestData.CategoryName, requestData.ApplicationName);

            ArgumentNullException.ThrowIfNull(requestData.Data, nameof(requestData.Data));

            var appId = GetApplicationId(applicationName)
                    ?? throw new ArgumentException($"Application '{applicationName}' not found.");

            LogFileBase? fileConfiguration;
            // Unlike the other actions, the category must be exactly ContentFile or LogFileEvent;
            // anything else gets a 400 instead of defaulting to LogFileEvents.
            if (categoryName == CategoryTypeService.ContentFile.Name)
            {
                fileConfiguration = _agentSettings.Value.Monitoring.LogFiles
                    .FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId)
                    ?? throw new NullReferenceException($"Log file '{resourceName}' not found.");
            }
            else if (categoryName == CategoryTypeService.LogFileEvent.Name)
            {
                fileConfiguration = _agentSettings.Value.Monitoring.LogFileEvents
                    .FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId)
                    ?? throw new NullReferenceException($"Log file event '{resourceName}' not found.");
            }
            else
            {
                // The error details name the resource even though the mismatch is in the category.
                return BadRequest(new { Error = "Bad Category", ErrorDetails = $"There is a problem matching a monitoring configuration with the following name: '{resourceName}'." });
            }

            if (fileConfiguration == null)
            {
                return BadRequest(new { Error = "Bad Configuration", ErrorDetails = $"There is a problem matching a monitoring configuration with the following name: '{resourceName}'." });
            }

            // Flurl decoding with the second argument set treats plus signs as spaces, so a path
            // containing a literal plus must arrive percent-encoded.
            var file = Flurl.Url.Decode(requestData.Data, true);

            // A path outside the monitor's folder is reported the same way as a file that could
            // not be deleted, so the client sees one error shape for both.
            if (!IsWithinFolder(fileConfiguration.Folder, file))
            {
                return BadRequest(new { Error = "File not found", ErrorDetails = $"There is a problem to delete the file: '{file}'." });
            }

            // Success builds the collection by hand with an IsDeleted flag and an empty message;
            // Href and Version stay unset.
            if (_lfpServiceHelper.IsFileDeleted(file))
            {
                apiCollectionDto.Collection = new CollectionDto();

                apiCollectionDto.Collection.Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>{ new Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto
                {
                    Data = new
                    {
                        IsDeleted = true,
                        Message = string.Empty
                    }
                 }};

                return Ok(apiCollectionDto);
            }

            // Reached when the helper reports the file was not deleted, for whatever reason it
            // gives.
            return BadRequest(new { Error = "File not found", ErrorDetails = $"There is a problem to delete the file: '{file}'." });
        }

        #region private methods
        /// <summary>
        /// Wraps any payload in a collection with exactly one item, the current request URL as Href
        /// and the assembly file version; a null payload becomes an empty object so Items never
        /// holds null.
        /// </summary>
        private ApiCollectionDto GetApiCollection(object? data = null)
        {
            var apiCollectionDto = new ApiCollectionDto();

            // Version comes from the assembly of the runtime type, falling back to the executing
            // assembly, and becomes an empty string when the file has no version info; Href needs
            // an active HttpContext, so this only works inside a request.
            apiCollectionDto.Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto { Data = data ?? new { } }
                ],
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? Assembly.GetExecutingAssembly().Location).FileVersion ?? string.Empty
            };

            return apiCollectionDto;
        }
        #endregion

        /// <summary>
        /// Clears the current AI diagnostics error state and resets the monitoring interval.
        /// </summary>
        [Route("clearaidiagnostics")]
        [HttpPost]
        public async Task<IActionResult> ClearAiDiagnostics(
        [FromServices] AIDiagnosticsResult aIDiagnosticsResult,
        [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            try
            {
                _logger.LogInformation("Clearing AI Diagnostics error state");

                // Resets the shared result to Healthy with a fixed analysis text, so the details
                // view shows the cleared state until the result is next updated elsewhere.
                aIDiagnosticsResult.IsManuallyCleared = true;
                aIDiagnosticsResult.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Healthy;
                aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
                aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

                // Should start now
                var now = DateTimeOffset.Now;
                // The clear time uses local time in the round-trip format, which keeps the offset
                // so the instant can be recovered later.
                _aiDiagnosticsSettingsModel.ClearTime = now.ToString("O");

                // Only the AI settings object is saved; it is the instance captured from the
                // options snapshot in the constructor.
                await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);

                // Return success response
                var apiCollection = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Items = new List<ItemDto> { new ItemDto { Data = new { } } },
                        Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                    }
                };

                // Version here uses the runtime type's assembly with no fallback, unlike
                // GetApiCollection.
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Failures return a 500 with a fixed text; the exception details go only to the
                // log.
                _logger.LogError(ex, "Error clearing AI Diagnostics state");
                return StatusCode(500, "Failed to clear AI diagnostics state");
            }
        }

        /// <summary>
        /// Gets the AI diagnostics details for showing diagnostics results.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>The AI diagnostics details view model.</returns>
        protected override async Task<object?> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
        {
            // Any exception in this block is logged and turned into a fallback model, so callers
            // always receive an object and never an exception.
            try
            {
                // Category comes from the injected CategoryTypeService instance, not from the
                // static members used elsewhere; only resource and application names actually come
                // from the request.
                var categoryName = _categoryTypes.AiDiagnostics.Name;
                ValidateArgs(resourceName, categoryName, applicationName);

                _logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}", resourceName);

                // Validate configuration
                var isConfigured = ValidateAIDiagnosticsConfiguration(_aiDiagnosticsSettingsModel);

                // Parse analysis into sections
                var (whatWentWrong, whyItMatters, nextSteps) = ParseAIAnalysis(_aIDiagnosticsResult.Analysis);

                // Status text, CSS class and icon are all derived from the same status code, and
                // the relative time falls back to Never when Timestamp still holds its default
                // value.
                var data = new
                {
                    StatusCode = _aIDiagnosticsResult.StatusCode,
                    StatusText = GetStatusText(_aIDiagnosticsResult.StatusCode),
                    StatusClass = GetStatusClass(_aIDiagnosticsResult.StatusCode),
                    StatusIcon = GetStatusIcon(_aIDiagnosticsResult.StatusCode),
                    LastScanTimestamp = _aIDiagnosticsResult.Timestamp,
                    LastScanRelativeTime = _aIDiagnosticsResult.Timestamp == default ? "Never" : GetRelativeTime(_aIDiagnosticsResult.Timestamp),
                    ScanInterval = _aiDiagnosticsSettingsModel.IntervalInSeconds,
                    IsConfigured = isConfigured,
                    HasAnalysis = !string.IsNullOrEmpty(_aIDiagnosticsResult.Analysis),
                    WhatWentWrong = whatWentWrong,
                    WhyItMatters = whyItMatters,
                    NextSteps = nextSteps,
                    RawAnalysis = _aIDiagnosticsResult.Analysis ?? "No analysis available"
                };

                return await Task.FromResult(data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting AI Diagnostics details");

                // Uses the same property names as the success object so the caller gets one shape
                // in both cases, with the exception message exposed in RawAnalysis.
                return new
                {
                    StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error,
                    StatusText = "Error",
                    StatusClass = "error",
                    StatusIcon = "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                    LastScanTimestamp = DateTime.UtcNow,
                    LastScanRelativeTime = "Error",
                    ScanInterval = 300,
                    IsConfigured = false,
                    HasAnalysis = false,
                    WhatWentWrong = "Failed to load AI diagnostics details",
                    WhyItMatters = string.Empty,
                    NextSteps = string.Empty,
                    RawAnalysis = $"Error: {ex.Message}"
                };
            }
        }

        #region Private helper methods

        /// <summary>
        /// GetEditAction gets a LogFileEvents edit data.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <param name="categoryType">The category</param>
        /// <returns>A dto containing EDIT data.</returns>
        [NonAction]
        public object? GetEditAction(string resourceName, string applicationName, string categoryType)
        {
            // Null names throw ArgumentNullException before any lookup; an unknown application or
            // missing monitor then throws from the lookups below.
            ValidateArgs(resourceName, categoryType, applicationName);

            // Shown as the time option text whenever the monitor has no IncludeFileByTime value or
            // no matching option text is found.
            string? descriptionResult = "not set";

            // Contains all the requested settings data; based on the current file/EventLogEntry
            LogFileBase? fileConfiguration = null;

            // Application and monitor are resolved the same way as in the HTTP actions, so an edit
            // model always matches what those actions would act on.
            var appId = GetApplicationId(applicationName)
                            ?? throw new ArgumentException($"Application '{applicationName}' not found.");

            // Check if CategoryName is ContentFile or LogFileEvent
            if (categoryType == CategoryTypeService.ContentFile.Name)
            {
                // Get the discovered file based on the provided rowkey and return the edit model
                fileConfiguration = _agentSettings.Value.Monitoring.LogFiles.FirstOrDefault(ws => (ws.Name == resourceName) && (ws.ApplicationId == appId))
                        ?? throw new NullReferenceException($"Log file '{resourceName}' not found.");
            }
            else
            {
                // Get the discovered file based on the provided rowkey and return the edit model
                fileConfiguration = _agentSettings.Value.Monitoring.LogFileEvents.FirstOrDefault(ws => (ws.Name == resourceName) && (ws.ApplicationId == appId))
                        ?? throw new NullReferenceException($"Log file event '{resourceName}' not found.");
            }

            // Get the description of the include file by time option
            if (fileConfiguration.IncludeFileByTime != null)
            {
                // The option value is cast to int and matched against option keys; only a matching
                // entry with a non-null Value replaces the default text.
                var mySettings = TimeOptions.GetTimeOptions.FirstOrDefault(t => t.Key == (int)fileConfiguration.IncludeFileByTime);
                if (mySettings.Value != null)
                {
                    descriptionResult = mySettings.Value;
                }
            }

            // Metadata carries folder, filter and display flags; Configuration carries the
            // editable values that SaveFileConfig later accepts, with Rowkey set to the resource
            // name and includeChildFolder_text giving a Yes or No label for the boolean.
            return new
            {
                Metadata = new
                {
                    filePath = fileConfiguration.Folder,
                    fileName = fileConfiguration.Filter,
                    applicationName,
                    options = descriptionResult,
                    includeChildFolder = fileConfiguration.IncludeChildFolder,
                    includeChildFolder_text = fileConfiguration.IncludeChildFolder ? "Yes" : "No",
                    folder = fileConfiguration.Folder,
                    isDateMatch = categoryType == CategoryTypeService.ContentFile.Name ? ((LogFile)fileConfiguration).IsDateMatch : true,
                },
                Configuration = new
                {
                    CategoryName = categoryType,
                    Rowkey = resourceName,
                    Description = fileConfiguration.Description,
                    ClearDateTime = fileConfiguration.ClearDateTime,
                    ReadOnly = CategoryTypeService.ContentFile.Name == categoryType ? "readonly" : string.Empty,
                    ShowFileRelatedFields = CategoryTypeService.ContentFile.Name == categoryType ? true : false,
                    WarningTimeSpan = fileConfiguration.WarningTimeSpan,
                    ErrorTimeSpan = fileConfiguration.ErrorTimeSpan
                }
            };
        }

        /// <summary>
        /// First application whose name matches ignoring case wins; returns null when none matches,
        /// which every caller turns into an exception or a not-found result.
        /// </summary>
        [NonAction]

        public int? GetApplicationId(string appName)
        {
            return _agentSettings.Value.Monitoring.Applications
                .FirstOrDefault(a => string.Equals(a.Name, appName, StringComparison.OrdinalIgnoreCase))?.ApplicationId;
        }

        /// <summary>
        /// Returns true only when the file's absolute path starts with the monitor folder's
        /// absolute path plus a separator; blank file paths are rejected outright.
        /// </summary>
        private static bool IsWithinFolder(string? folder, string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return false;

            // A null or empty folder resolves against the process's current directory; the
            // trailing separator stops a sibling such as Logs2 from matching a folder named Logs.
            var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!Path.EndsInDirectorySeparator(baseFolder))
                baseFolder += Path.DirectorySeparatorChar;

            // Full-path resolution collapses relative segments first, so a path such as
            // Logs/../other.txt resolves outside Logs and fails the prefix test.
            var fullPath = Path.GetFullPath(file);
            // Windows paths compare ignoring case and other platforms compare exactly, matching
            // how those file systems usually treat names.
            var comparison = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return fullPath.StartsWith(baseFolder, comparison);
        }

        /// <summary>
        /// Rejects nulls only; empty or whitespace names pass and are left to the lookups that
        /// follow.
        /// </summary>
        private void ValidateArgs(string resourceName, string categoryName, string applicationName)
        {
            ArgumentNullException.ThrowIfNull(resourceName, "Argument for 'resourceName' is missing.");
            ArgumentNullException.ThrowIfNull(categoryName, "Argument for 'categoryName' is missing.");
            ArgumentNullException.ThrowIfNull(applicationName, "Argument for 'applicationName' is missing.");
        }

        /// <summary>
        /// Validates AI diagnostics configuration.
        /// </summary>
        private bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
        {
            // Check if enabled
            if (!settings.Enabled)
                return false;

            // Check required fields
            if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
                return false;

            // Check provider-specific requirements
            var provider = settings.Provider?.ToLowerInvariant() ?? "azure";
            // A missing provider counts as azure and names are lower-cased, so OpenAI with an API
            // key and no endpoint is valid, while an unknown provider is always invalid.
            return provider switch
            {
                "azure" or "azureopenai" =>
                    !string.IsNullOrWhiteSpace(settings.Endpoint) &&
                    !string.IsNullOrWhiteSpace(settings.ApiKey),
                "openai" =>
                    !string.IsNullOrWhiteSpace(settings.ApiKey),
                "ollama" =>
                    !string.IsNullOrWhiteSpace(settings.Endpoint),
                _ => false
            };
        }

        /// <summary>
        /// Splits AI text into what went wrong, why it matters and next steps by header prefixes;
        /// for example Problem: disk full, Impact: writes fail, Actions: free space yields disk
        /// full, writes fail and free space.
        /// </summary>
        private (string WhatWentWrong, string WhyItMatters, string NextSteps) ParseAIAnalysis(string? analysis)
        {
            // Null or empty analysis gives three empty strings, which the details view shows as
            // empty sections alongside HasAnalysis false.
            if (string.IsNullOrEmpty(analysis))
                return (string.Empty, string.Empty, string.Empty);

            // Simple line-based parsing logic
            var lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            string whatWentWrong = string.Empty;
            string whyItMatters = string.Empty;
            string nextSteps = string.Empty;

            // Content is collected for the current section and written out only when the next
            // header or the end of the text arrives.
            var currentSection = string.Empty;
            var currentContent = new StringBuilder();

            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();

                // Header prefixes are compared ignoring case after trimming; a repeated header of
                // the same kind replaces the earlier section's text instead of adding to it.
                if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
                    trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
                    trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }
                    currentSection = "what";
                    currentContent.Clear();
                    // Keeps the text after the first colon on the header line, so a header with
                    // nothing after it starts the section with an empty line that the final Trim
                    // removes.
                    currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (trimmedLine.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }
                    currentSection = "why";
                    currentContent.Clear();
                    currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (trimmedLine.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }
                    currentSection = "next";
                    currentContent.Clear();
                    currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (!string.IsNullOrEmpty(currentSection))
                {
                    // Lines without a header belong to the open section; blank lines between
                    // paragraphs remain only as inner line breaks after the final Trim.
                    currentContent.AppendLine(trimmedLine);
                }
                else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmedLine))
                {
                    // If we don't have a clear structure, put everything in "what went wrong"
                    currentSection = "what";
                    // Text before any header opens an implicit what section, so analysis with no
                    // headers ends up entirely in WhatWentWrong.
                    currentContent.AppendLine(trimmedLine);
                }
            }

            // Set the last section
            if (!string.IsNullOrEmpty(currentSection))
            {
                // Without this final write the last section read would be lost, since sections are
                // otherwise only written when a new header appears.
                SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
            }

            return (whatWentWrong, whyItMatters, nextSteps);
        }

        /// <summary>
        /// Maps the four known status codes to labels; any other value shows as Unknown.
        /// </summary>
        private string GetStatusText(Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto statusCode)
        {
            return statusCode switch
            {
                Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Healthy => "Healthy",
                Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning => "Warning",
                Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error => "Error",
                Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable => "Unavailable",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Section keys must match the literals set in ParseAIAnalysis; any other key is ignored
        /// silently.
        /// </summary>
        private void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
        {
            switch (section)
            {
                case "what":
                    whatWentWrong = content;
                    break;
                case "why":
                    whyItMatters = content;
                    break;
                case "next":
                    nextSteps = content;
                    break;
            }
        }

        /// <summary>
        /// Only Healthy and Warning get their own class; Error, Unavailable and any other value all
        /// use error.
        /// </summary>
        private string GetStatusClass(Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto statusCode)
        {
            return statusCode switch
            {
                Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Healthy => "healthy",
                Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning => "warning",
                _ => "error"
            };
        }

        /// <summary>
        /// Returns icon markup inserted into the view as is; Unavailable and unknown codes share
        /// the question-circle icon.
        /// </summary>
        private string GetStatusIcon(Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto statusCode)
        {
            return statusCode switch
            {
                Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Healthy => "<i class=\"fas fa-fw fa-check-circle\"></i>",
                Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error => "<i class=\"fas fa-fw fa-times-circle\"></i>",
                Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
                _ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
            };
        }

        /// <summary>
        /// Produces coarse ages: for example a timestamp 90 minutes old gives 1 hour ago, and
        /// anything 7 days or older is shown as a date in invariant culture.
        /// </summary>
        private string GetRelativeTime(DateTime timestamp)
        {
            // The timestamp is compared with UtcNow, so it must be in UTC; a future timestamp
            // gives a negative span and reads Just now.
            var timeSpan = DateTime.UtcNow - timestamp;

            if (timeSpan.TotalMinutes < 1)
                return "Just now";

            // Casting to int truncates, so 119 seconds reads 1 minute ago, and the singular form
            // is chosen only for exactly one.
            if (timeSpan.TotalMinutes < 60)
                return $"{(int)timeSpan.TotalMinutes} minute{((int)timeSpan.TotalMinutes == 1 ? "" : "s")} ago";

            if (timeSpan.TotalHours < 24)
                return $"{(int)timeSpan.TotalHours} hour{((int)timeSpan.TotalHours == 1 ? "" : "s")} ago";

            if (timeSpan.TotalDays < 7)
                return $"{(int)timeSpan.TotalDays} day{((int)timeSpan.TotalDays == 1 ? "" : "s")} ago";

            // Older timestamps show the month abbreviation, day, year and 24-hour time, with no
            // time zone marker.
            return timestamp.ToString("MMM dd, yyyy HH:mm", CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
