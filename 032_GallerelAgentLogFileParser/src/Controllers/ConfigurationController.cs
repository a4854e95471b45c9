/*
 * Serves the agent's monitoring configuration over three routes: one reads it with its JSON
 * schema, one exports the raw settings JSON, and one saves a new configuration. Reads and exports
 * share GetSettingsAndVersion, which prefers the persisted settings text, falls back to
 * serializing the injected SettingsRoot, and pairs the result with the version from options. A
 * save first runs ValidateSettingsBeforeSaving on the request string, which collects every problem
 * as an ErrorDto; any error ends the request with a 400 that lists each one. Only a configuration
 * that passes is deserialized again, given ConfigurationIds by GenerateGuids, written through the
 * save service and read back for the reply.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.LogFileParser.Controllers;

/// <summary>
/// Each action sets its own absolute route and there is no controller-level prefix. Because of
/// [ApiController], a body that cannot bind to a string is answered with 400 before
/// SaveConfiguration runs.
/// </summary>
[ApiController]
public class ConfigurationController : ControllerBase
{
    private readonly ILogger<ConfigurationController> _logger;
    private readonly IRemoteConfigJsonService _remoteConfigJsonService; 
    /// <summary>
    /// Used only to read the persisted settings and to serialize the fallback; saving goes through
    /// the saveSettingsService action parameter, which is resolved from the same interface.
    /// </summary>
    private readonly ISaveProtectedSettingsService _settingsProtectionService;

    public ConfigurationController(
        ILogger<ConfigurationController> logger,
        IRemoteConfigJsonService remoteConfigJsonService,
        ISaveProtectedSettingsService settingsProtectionService,
        IWebHostEnvironment webHostEnvironment
        )
    {
        _logger = logger;
        _remoteConfigJsonService = remoteConfigJsonService;
        _settingsProtectionService = settingsProtectionService;
    }

    /// <summary>
    /// Answers with a single item whose Data pairs the current settings JSON with the schema from
    /// the remote config service, plus the configured version.
    /// </summary>
    [HttpGet]
    [Route("configuration")]
    public async Task<ApiCollectionDto> Get(
        [FromServices] SettingsRoot agentSettings,
        [FromServices] IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.VersionSettingsModel> versionModel
        )
    {
        try
        {
            (string agentSettingsJson, string version) = await GetSettingsAndVersion(versionModel, agentSettings);
            return GetApiCollection(agentSettingsJson, version);
        }
        catch (Exception ex)
        {
            // The new exception carries only the original message text, without the original
            // exception as inner exception, so its stack trace is not kept here.
            throw new Exception($"Error while reading the configuration. Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// The body is bound as a string that holds the whole SettingsRoot JSON. Steps run in a fixed
    /// order: validate, deserialize, fill ids, save, then read back.
    /// </summary>
    [HttpPut]
    [Route("saveconfiguration")]
    public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration(
        [FromBody] string settings,
        [FromServices] IWebHostEnvironment webHostEnvironment,
        [FromServices] ISaveProtectedSettingsService saveSettingsService,
        [FromServices] IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.VersionSettingsModel> versionModel,
        [FromServices] IServiceScopeFactory serviceScopeFactory
        )
    {
        try
        {
            // ----
            // Validate the settings before saving!

            if (!ValidateSettingsBeforeSaving(settings, out var errors))
            {
                // Nothing has been deserialized into settings or saved yet, so a rejected request
                // leaves the persisted configuration untouched.
                return GetValidationBadRequest(errors);
            }

            // Parses the same text a second time because the validator keeps its parsed copy to
            // itself; validation has already proven that Settings.Monitoring is present.
            SettingsRoot agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings);
            // The validator already rejects a JSON null, so this throw is reached only if the two
            // parses disagree; the catch below turns it into a 500.
            ArgumentNullException.ThrowIfNull(agentSettings, nameof(agentSettings));

            // ConfigurationIds need to be unique. Generate new ones where an Id is set to "00000000-0000-0000-0000-000000000000".
            GenerateGuids(agentSettings);

            // GenerateGuids has already changed agentSettings in place, so the saved settings
            // include the new ConfigurationIds.
            await saveSettingsService.SaveAsync(agentSettings);

            // The reply is built from what ReadPersistedAsync returns after the save;
            // agentSettings is serialized only when that read returns null.
            var (agentSettingsJson, version) = await GetSettingsAndVersion(versionModel, agentSettings);
            return Ok(GetApiCollection(agentSettingsJson, version));

        }
        catch (Exception ex)
        {
            // The full exception goes only to the log; the client gets the fixed message below,
            // with Code "500" and an empty Items list.
            _logger.LogError(ex, "Error while saving the configuration");
            ApiCollectionDto apiCollectionErrors = new()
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
            // The same ApiCollectionDto shape as a success is used, so a client reads
            // Collection.Error instead of Items.
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollectionErrors);
        }
    }

    /// <summary>
    /// Uses the same settings source and version as Get, but without the schema wrapper.
    /// </summary>
    [HttpGet]
    [Route("exportconfiguration")]
    public async Task<ApiCollectionDto> ExportConfiguration(
        [FromServices] SettingsRoot agentSettings,
        [FromServices] IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.VersionSettingsModel> versionModel
        )
    {
        try
        {
            (string agentSettingsJson, string version) = await GetSettingsAndVersion(versionModel, agentSettings);
            return new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Version = version,
                    Items =
                    [
                        new ItemDto
                        {
                            // Data here is the bare settings JSON string rather than a
                            // RemoteConfigurationDto, so an export holds no schema.
                            Data = agentSettingsJson
                        }
                    ]
                }
            };
        }
        catch (Exception ex)
        {
            throw new Exception($"Error while exporting the configuration. Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Shared by all three actions; SaveConfiguration calls it only after SaveAsync, so it then
    /// reads the settings just written.
    /// </summary>
    private async Task<(string agentSettingsJson, string version)> GetSettingsAndVersion(IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.VersionSettingsModel> versionModel, SettingsRoot agentSettings)
    {
        // A non-null result from the persisted store takes precedence over the SettingsRoot passed
        // in, even when that SettingsRoot was just deserialized from the request.
        var settings = await _settingsProtectionService.ReadPersistedAsync();
        // The fallback uses the protection service's own Serialize, so both branches produce text
        // from the same service.
        var agentSettingsJson = settings ?? _settingsProtectionService.Serialize(agentSettings);
        
        // IOptionsSnapshot gives a value computed once per request, so a configuration reload is
        // seen by the next request.
        var version = GetVersion(versionModel.Value);
        return new(agentSettingsJson, version);
    }

    private string GetVersion(Gallerel.Libraries.Agent.Settings.VersionSettingsModel versionModel)
    {
        return versionModel.Version;
    }

    /// <summary>
    /// Wraps the settings string and the current schema in one item; both Get and the success path
    /// of SaveConfiguration use this shape.
    /// </summary>
    private ApiCollectionDto GetApiCollection(string agentSettings, string version)
    {
        return new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = version,
                Items =
                [
                    new ItemDto
                    {
                        // The schema is fetched again on every call rather than cached in this
                        // controller.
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

    /// <summary>
    /// Perform validation on all enabled events to ensure required fields, timespan format, regular expressions et al
    /// </summary>
    private bool ValidateSettingsBeforeSaving(string settings, out List<ErrorDto> errors)
    {
        // Errors accumulate instead of stopping at the first one, so a single response can report
        // every problem; only the structural, missing-application and duplicate-combination checks
        // return early.
        errors = [];
        try
        {
            // Malformed JSON makes the deserializer throw, and the outer catch turns that into
            // VALIDATION-ERROR.
            var fullSettings = JsonSerializer.Deserialize<SettingsRoot>(settings);
            // A null root, a null Settings or a null Monitoring all end validation at once,
            // because every later check reads through Monitoring.
            if (fullSettings?.Settings?.Monitoring == null)
            {
                errors.Add(new ErrorDto()
                {
                    Code = "SETTINGS-001",
                    Title = "Configuration error",
                    Message = "Invalid settings structure."
                });
                // Returns before any other check, so SETTINGS-001 is then the only error reported.
                return false;
            }

            var monitoringSettings = fullSettings.Settings.Monitoring;
            // The global polling interval must be at least 60 seconds: 59 adds Int-001 and 60
            // passes. Validation continues afterwards, so later errors still collect.
            var intervalSeconds = monitoringSettings.IntervalInSeconds;
            // Null lists count as empty, so a configuration without them is checked like one with
            // empty lists.
            var apps = monitoringSettings.Applications ?? [];
            var logFileEvents = monitoringSettings.LogFileEvents ?? [];
            var logFiles = monitoringSettings.LogFiles ?? [];

            // Reused for both the Name and the ApplicationId duplicate checks below; each check
            // overwrites it.
            var anyDuplicatedApplications = false;

            //---
            // GLOBAL POLLING

            if (intervalSeconds < 60)
                errors.Add(new ErrorDto()
                {
                    Code = "Int-001",
                    Title = "Configuration error",
                    Message = $"Global polling interval should be greater than or equals to 60. "
                });

            // ---

            if (logFileEvents.Count > 0 || logFiles.Count > 0)
            {
                // We must have alteast one application
                if (apps.Count == 0)
                {
                    // Any LogFileEvent or LogFile, enabled or not, needs at least one Application
                    // to exist.
                    errors.Add(new ErrorDto()
                    {
                        Code = "APP-001",
                        Title = "Configuration error",
                        Message = "There are no Application entries defined. You must associate all configurations with an Application. Then, add one or more Applications and retry the save operation."
                    });
                    // Returns at once, so per-entry checks such as missing folders are skipped;
                    // only an Int-001 error added earlier stays alongside APP-001.
                    return false;
                }
            }

            //----
            // Application Name duplicates.
            if (apps.Count > 0)
            {
                // Null or empty names are ignored, and names are compared with the default
                // case-sensitive equality, so "Web" and "web" do not count as duplicates here.
                anyDuplicatedApplications = apps
                    .Where(t => !string.IsNullOrEmpty(t.Name))
                    .GroupBy(x => x.Name)
                    .Any(g => g.Count() > 1);

                // Only one APP-002 is added however many names repeat, and validation continues.
                if (anyDuplicatedApplications)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "APP-002",
                        Title = "Duplicate error",
                        Message = "Duplicates of Applications (Name) are not allowed. Make sure to set unique names"
                    });
                }


                // ApplicationId 0 is left out because 0 is the value the LogFileEvent check treats
                // as no application set; two applications with id 0 pass.
                anyDuplicatedApplications = apps
                    .Where(t => t.ApplicationId != 0)
                    .GroupBy(x => x.ApplicationId)
                    .Any(g => g.Count() > 1);

                if (anyDuplicatedApplications)
                {
                    // A single APP-003 is added for any number of repeated ids.
                    errors.Add(new ErrorDto()
                    {
                        Code = "APP-003",
                        Title = "Duplicate error",
                        Message = "Duplicates of Applications (ApplicationId) are not allowed. Make sure to set unique Ids"
                    });
                }
            }

            // Check for duplicate LogFileEvent names (case-insensitive).
            var duplicateLogFileEvents = logFileEvents
                .Where(lfe => !string.IsNullOrEmpty(lfe.Name))
                .GroupBy(lfe => lfe.Name, StringComparer.OrdinalIgnoreCase)
                .Where(g => g.Count() > 1)
                .ToList();

            // Unlike the Application check, this one compares names case-insensitively and reports
            // each repeated name separately with its count; disabled entries count too.
            if (duplicateLogFileEvents.Count != 0)
            {
                foreach (var duplicate in duplicateLogFileEvents)
                {
                    // For example, "Error" and "error" form one group with Key "Error" (the first
                    // seen) and a count of 2.
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-NAME-DUPLICATE",
                        Title = "Duplicate name",
                        Message = $"LogFileEvent Name '{duplicate.Key}' is used {duplicate.Count()} times. Each LogFileEvent must have a unique name."
                    });
                }
            }

            // Check for duplicate LogFile names (case-insensitive).
            var duplicateLogFiles = logFiles
                .Where(lf => !string.IsNullOrEmpty(lf.Name))
                .GroupBy(lf => lf.Name, StringComparer.OrdinalIgnoreCase)
                .Where(g => g.Count() > 1)
                .ToList();

            // Same rule as for LogFileEvents: names that differ only in case collide, and empty
            // names are skipped.
            if (duplicateLogFiles.Count != 0)
            {
                foreach (var duplicate in duplicateLogFiles)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LF-NAME-DUPLICATE",
                        Title = "Duplicate name",
                        Message = $"LogFile Name '{duplicate.Key}' is used {duplicate.Count()} times. Each LogFile must have a unique name."
                    });
                }
            }

            // Validate each LogFileEvent (only enabled ones)
            foreach (var lfe in logFileEvents.Where(x => x.Enabled))
            {
                // ClearDateTime validation
                if (!string.IsNullOrWhiteSpace(lfe.ClearDateTime))
                {
                    // A null format provider means the current culture is used, so
                    // culture-specific forms may also parse; RoundtripKind keeps the parsed Kind
                    // and offset information. A blank value is allowed and skipped.
                    if (!DateTime.TryParse(lfe.ClearDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind, out _))
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "LFE-017",
                            Title = "Invalid DateTime format",
                            Message = $"LogFileEvent '{lfe.Name}': ClearDateTime '{lfe.ClearDateTime}' is not in valid ISO 8601 format. Expected format: yyyy-MM-ddTHH:mm:ss.fff+/-timezoneoffset (e.g., '2019-05-17T13:37:00.123+02:00')"
                        });
                    }
                }

                // Validate ApplicationId
                if (lfe.ApplicationId == 0)
                {
                    // For LogFileEvents an application is mandatory: 0 gives LFE-015, and a
                    // non-zero id missing from Applications gives LFE-016.
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-015",
                        Title = "Missing application",
                        Message = "The LogFileEvent with Name: '" + lfe.Name + "' does not have an Application ID set. Please assign a valid Application."
                    });
                }
                else if (!apps.Any(a => a.ApplicationId == lfe.ApplicationId))
                {
                    // Matched against every application, whether or not its own ApplicationId is
                    // unique.
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-016",
                        Title = "Missing application",
                        Message = $"The LogFileEvent with Name: '{lfe.Name}' has an Application ID set to '{lfe.ApplicationId}' but there is no Application with this ID."
                    });
                }

                // Folder validation
                if (string.IsNullOrWhiteSpace(lfe.Folder))
                {
                    // Blank paths are reported as missing and are not checked for existence.
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-001",
                        Title = "Configuration error",
                        Message = "LogFileEvent '" + lfe.Name + "': Folder path is required."
                    });
                }
                else if (!Directory.Exists(lfe.Folder))
                {
                    // Existence is checked on the machine running this API at save time;
                    // Directory.Exists also returns false when the path cannot be accessed.
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-002",
                        Title = "Configuration error",
                        Message = $"LogFileEvent '{lfe.Name}': Folder path '{lfe.Folder}' does not exist."
                    });
                }

                // StartMatch validation
                if (string.IsNullOrWhiteSpace(lfe.StartMatch.LineContains))
                {
                    // If StartMatch itself were null this access would throw, and the outer catch
                    // would report VALIDATION-ERROR instead of field errors.
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-003",
                        Title = "Configuration error",
                        Message = "LogFileEvent '" + lfe.Name + "': StartMatch LineContains is required."
                    });
                }

                // MatchDate and MatchValue are required for both StartMatch and EndMatch, but only
                // MatchDate and LineContains are compiled as regular expressions below.
                if (string.IsNullOrWhiteSpace(lfe.StartMatch.MatchDate))
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-004",
                        Title = "Configuration error",
                        Message = "LogFileEvent '" + lfe.Name + "': StartMatch MatchDate is required."
                    });
                }

                if (string.IsNullOrWhiteSpace(lfe.StartMatch.MatchValue))
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-005",
                        Title = "Configuration error",
                        Message = "LogFileEvent '" + lfe.Name + "': StartMatch MatchValue is required."
                    });
                }

                // EndMatch validation
                if (string.IsNullOrWhiteSpace(lfe.EndMatch.LineContains))
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-006",
                        Title = "Configuration error",
                        Message = "LogFileEvent '" + lfe.Name + "': EndMatch LineContains is required."
                    });
                }

                if (string.IsNullOrWhiteSpace(lfe.EndMatch.MatchDate))
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-007",
                        Title = "Configuration error",
                        Message = "LogFileEvent '" + lfe.Name + "': EndMatch MatchDate is required."
                    });
                }

                if (string.IsNullOrWhiteSpace(lfe.EndMatch.MatchValue))
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-008",
                        Title = "Configuration error",
                        Message = "LogFileEvent '" + lfe.Name + "': EndMatch MatchValue is required."
                    });
                }

                // TimeSpan validation
                if (!TimeSpan.TryParse(lfe.WarningTimeSpan, out _))
                {
                    // TimeSpan.TryParse accepts forms such as "00:05:00" (five minutes) or
                    // "1.02:30:00" (one day, two hours, thirty minutes); a bare "30" parses as
                    // thirty days, and null fails.
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-009",
                        Title = "Configuration error",
                        Message = "LogFileEvent '" + lfe.Name + "': Invalid WarningTimeSpan format. Use format 'days.hours:minutes:seconds'."
                    });
                }

                // Only the format is checked; the two spans are not compared with each other or
                // with the polling interval.
                if (!TimeSpan.TryParse(lfe.ErrorTimeSpan, out _))
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-010",
                        Title = "Configuration error",
                        Message = "LogFileEvent '" + lfe.Name + "': Invalid ErrorTimeSpan format. Use format 'days.hours:minutes:seconds'."
                    });
                }

                // Regex validation
                try
                {
                    // Compiled whether or not it is blank: an empty or whitespace pattern
                    // compiles, but a null one throws, so a null LineContains yields LFE-011 in
                    // addition to LFE-003.
                    _ = new Regex(lfe.StartMatch.LineContains);
                }
                catch (Exception ex)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-011",
                        Title = "Invalid Regex",
                        Message = "LogFileEvent '" + lfe.Name + "': StartMatch LineContains regex is invalid. Error: " + ex.Message
                    });
                }

                // Unlike LineContains, MatchDate is compiled only when non-blank, because a blank
                // value is already reported as LFE-004.
                try
                {
                    if (!string.IsNullOrWhiteSpace(lfe.StartMatch.MatchDate))
                    {
                        _ = new Regex(lfe.StartMatch.MatchDate);
                    }
                }
                catch (Exception ex)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-012",
                        Title = "Invalid Regex",
                        Message = "LogFileEvent '" + lfe.Name + "': StartMatch MatchDate regex is invalid. Error: " + ex.Message
                    });
                }

                // Same as StartMatch: a null EndMatch LineContains reports both LFE-006 and
                // LFE-013.
                try
                {
                    _ = new Regex(lfe.EndMatch.LineContains);
                }
                catch (Exception ex)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-013",
                        Title = "Invalid Regex",
                        Message = "LogFileEvent '" + lfe.Name + "': EndMatch LineContains regex is invalid. Error: " + ex.Message
                    });
                }

                // A blank EndMatch MatchDate is already covered by LFE-007, so only a non-blank
                // value is compiled.
                try
                {
                    if (!string.IsNullOrWhiteSpace(lfe.EndMatch.MatchDate))
                    {
                        _ = new Regex(lfe.EndMatch.MatchDate);
                    }
                }
                catch (Exception ex)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-014",
                        Title = "Invalid Regex",
                        Message = "LogFileEvent '" + lfe.Name + "': EndMatch MatchDate regex is invalid. Error: " + ex.Message
                    });
                }

                // Filter validation (if provided)
                if (!string.IsNullOrWhiteSpace(lfe.Filter))
                {
                    // Filter is optional; only a non-blank value must compile.
                    if (!IsValidRegex(lfe.Filter))
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "LFE-018",
                            Title = "Invalid Regex",
                            Message = $"LogFileEvent '{lfe.Name}': Filter '{lfe.Filter}' is not a valid regular expression."
                        });
                    }
                }

                // ChildFolderRegexFilter validation (if provided)
                if (lfe.IncludeChildFolder && !string.IsNullOrWhiteSpace(lfe.ChildFolderRegexFilter))
                {
                    // The child folder filter is checked only when IncludeChildFolder is set; with
                    // the flag off, even an invalid pattern passes.
                    if (!IsValidRegex(lfe.ChildFolderRegexFilter))
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "LFE-019",
                            Title = "Invalid Regex",
                            Message = $"LogFileEvent '{lfe.Name}': Child folder filter '{lfe.ChildFolderRegexFilter}' is not a valid regular expression."
                        });
                    }
                }
            }

            // Validate each LogFile (only enabled ones)
            foreach (var lf in logFiles.Where(x => x.Enabled))
            {
                // ClearDateTime validation (if provided)
                if (!string.IsNullOrWhiteSpace(lf.ClearDateTime))
                {
                    // Same parse as for LogFileEvents, with error code LF-008.
                    if (!DateTime.TryParse(lf.ClearDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind, out _))
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "LF-008",
                            Title = "Invalid DateTime format",
                            Message = $"LogFile '{lf.Name}': ClearDateTime '{lf.ClearDateTime}' is not in valid ISO 8601 format. Expected format: yyyy-MM-ddTHH:mm:ss.fff+/-timezoneoffset (e.g., '2019-05-17T13:37:00.123+02:00')"
                        });
                    }
                }

                // Validate ApplicationId
                if (lf.ApplicationId != 0 && !apps.Any(a => a.ApplicationId == lf.ApplicationId))
                {
                    // Unlike LogFileEvents, a LogFile may leave ApplicationId at 0; only a
                    // non-zero id that matches no Application is reported.
                    errors.Add(new ErrorDto()
                    {
                        Code = "LF-011",
                        Title = "Missing application",
                        Message = $"The LogFile with Name: '{lf.Name}' has an Application ID set to '{lf.ApplicationId}' but there is no Application with this ID."
                    });
                }

                // Folder validation
                if (string.IsNullOrWhiteSpace(lf.Folder))
                {
                    // Folder rules match those of LogFileEvents: blank gives LF-001, and a path
                    // that does not exist on this machine gives LF-002.
                    errors.Add(new ErrorDto()
                    {
                        Code = "LF-001",
                        Title = "Configuration error",
                        Message = "LogFile '" + lf.Name + "': Folder path is required."
                    });
                }
                else if (!Directory.Exists(lf.Folder))
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LF-002",
                        Title = "Configuration error",
                        Message = $"LogFile '{lf.Name}': Folder path '{lf.Folder}' does not exist."
                    });
                }

                // Match LineContains validation
                if (string.IsNullOrWhiteSpace(lf.Match.LineContains))
                {
                    // A LogFile has a single Match instead of a start and end pair; LineContains
                    // is always required.
                    errors.Add(new ErrorDto()
                    {
                        Code = "LF-003",
                        Title = "Configuration error",
                        Message = "LogFile '" + lf.Name + "': Match LineContains is required."
                    });
                }

                // Match MatchDate validation (only required if IsDateMatch is true)
                if (lf.IsDateMatch)
                {
                    // With IsDateMatch off, MatchDate and MatchDateGroups may both stay blank.
                    if (string.IsNullOrWhiteSpace(lf.Match.MatchDate))
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "LF-004",
                            Title = "Configuration error",
                            Message = "LogFile '" + lf.Name + "': Match MatchDate is required when IsDateMatch is enabled."
                        });
                    }

                    // MatchDateGroups is required here but never parsed or compiled.
                    if (string.IsNullOrWhiteSpace(lf.Match.MatchDateGroups))
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "LF-005",
                            Title = "Configuration error",
                            Message = "LogFile '" + lf.Name + "': Match MatchDateGroups is required when IsDateMatch is enabled."
                        });
                    }
                }

                // Regex validation
                try
                {
                    // A null LineContains makes the constructor throw, so LF-006 is added next to
                    // LF-003.
                    _ = new Regex(lf.Match.LineContains);
                }
                catch (Exception ex)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LF-006",
                        Title = "Invalid Regex",
                        Message = "LogFile '" + lf.Name + "': Match LineContains regex is invalid. Error: " + ex.Message
                    });
                }

                // Compiled only when date matching is on and the pattern is non-blank; otherwise
                // LF-004 has already covered the missing value.
                if (lf.IsDateMatch && !string.IsNullOrWhiteSpace(lf.Match.MatchDate))
                {
                    try
                    {
                        _ = new Regex(lf.Match.MatchDate);
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "LF-007",
                            Title = "Invalid Regex",
                            Message = "LogFile '" + lf.Name + "': Match MatchDate regex is invalid. Error: " + ex.Message
                        });
                    }
                }

                // Filter validation (if provided)
                if (!string.IsNullOrWhiteSpace(lf.Filter))
                {
                    // Same optional-filter rule as for LogFileEvents, with code LF-009.
                    if (!IsValidRegex(lf.Filter))
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "LF-009",
                            Title = "Invalid Regex",
                            Message = $"LogFile '{lf.Name}': Filter '{lf.Filter}' is not a valid regular expression."
                        });
                    }
                }

                // ChildFolderRegexFilter validation (if provided)
                if (lf.IncludeChildFolder && !string.IsNullOrWhiteSpace(lf.ChildFolderRegexFilter))
                {
                    // As for LogFileEvents, only checked when IncludeChildFolder is set.
                    if (!IsValidRegex(lf.ChildFolderRegexFilter))
                    {
                        errors.Add(new ErrorDto()
                        {
                            Code = "LF-010",
                            Title = "Invalid Regex",
                            Message = $"LogFile '{lf.Name}': Child folder filter '{lf.ChildFolderRegexFilter}' is not a valid regular expression."
                        });
                    }
                }
            }

            // Check for duplicate LogFileEvent combinations (Name + ApplicationId must be unique)
            var duplicateLfeCombos = logFileEvents
                .GroupBy(lfe => new { lfe.Name, lfe.ApplicationId })
                .Where(g => g.Count() > 1)
                .ToList();

            // Groups every LogFileEvent, disabled ones included, by Name and ApplicationId with
            // case-sensitive name equality; such pairs have already been caught by the
            // case-insensitive name check, so they are reported twice.
            if (duplicateLfeCombos.Count != 0)
            {
                foreach (var duplicate in duplicateLfeCombos)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LFE-DUPLICATE",
                        Title = "Duplicate configuration",
                        Message = $"LogFileEvents are unique by Name and Application. There are multiple LogFileEvents with Name: '{duplicate.Key.Name}' and ApplicationId: '{duplicate.Key.ApplicationId}'."
                    });
                }

                // Returns before the LogFile combination check, so LF-DUPLICATE errors appear only
                // when no LFE-DUPLICATE was found.
                return false;
            }

            // Check for duplicate LogFile combinations (Name + ApplicationId must be unique)
            var duplicateLfCombos = logFiles
                .GroupBy(lf => new { lf.Name, lf.ApplicationId })
                .Where(g => g.Count() > 1)
                .ToList();

            // Same grouping for LogFiles; null names are grouped together as well, because no
            // empty-name filter is applied here.
            if (duplicateLfCombos.Count != 0)
            {
                foreach (var duplicate in duplicateLfCombos)
                {
                    errors.Add(new ErrorDto()
                    {
                        Code = "LF-DUPLICATE",
                        Title = "Duplicate configuration",
                        Message = $"LogFiles are unique by Name and Application. There are multiple LogFiles with Name: '{duplicate.Key.Name}' and ApplicationId: '{duplicate.Key.ApplicationId}'."
                    });
                }

                return false;
            }

            // Reached only after all checks; any single collected error, from the interval
            // onwards, makes the result false.
            return errors.Count == 0;
        }
        catch (Exception ex)
        {
            // Errors collected before the exception stay in the list, so the reply can hold them
            // plus this one.
            errors.Add(new ErrorDto()
            {
                Code = "VALIDATION-ERROR",
                Title = "Validation error",
                Message = "An error occurred during validation: " + ex.Message
            });
            return false;
        }
    }

    /// <summary>
    /// Validates if a pattern is a valid regular expression
    /// </summary>
    /// <param name="pattern">The regex pattern to validate</param>
    /// <returns>True if valid, false otherwise</returns>
    private static bool IsValidRegex(string pattern)
    {
        // Only ArgumentException is caught; invalid pattern errors derive from it, so a bad
        // pattern returns false instead of throwing. Callers pass only non-blank patterns.
        try
        {
            _ = new Regex(pattern);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Builds the 400 reply: a fixed top-level Error with Code "400", and one ItemDto per
    /// validation error with the ErrorDto as its Data, in the order the errors were found.
    /// </summary>
    private ActionResult<ApiCollectionDto> GetValidationBadRequest(List<ErrorDto> errors)
    {
        var apiCollectionErrors = new ApiCollectionDto()
        {
            Collection = new CollectionDto
            {
                Error = new ErrorDto()
                {
                    Code = "400",
                    Title = "Configuration Error",
                    Message = "The configuration contains errors and could not be saved. Please correct the configuration and try again."
                },
                Items = []
            }
        };

        // The caller always passes a list, so the null fallback only keeps this method usable on
        // its own.
        foreach (var error in errors ?? [])
        {
            apiCollectionErrors.Collection.Items.Add(new ItemDto()
            {
                Data = error
            });
        }

        // Uses the same ApiCollectionDto shape as the success and 500 replies.
        return BadRequest(apiCollectionErrors);
    }
    
    /// <summary>
    /// Changes the settings in place and must run after validation and before SaveAsync, so that
    /// the saved configuration already carries the ids.
    /// </summary>
    private static void GenerateGuids(SettingsRoot agentSettings)
    {
        // Check LogFiles
        foreach (var logFile in agentSettings.Settings.Monitoring.LogFiles ?? [])
        {
            // Only an id equal to Guid.Empty is replaced; any other id is kept unchanged.
            if (logFile.ConfigurationId == Guid.Empty)
            {
                logFile.ConfigurationId = Guid.NewGuid();
            }
        }

        // Check LogFileEvents
        foreach (var logFileEvent in agentSettings.Settings.Monitoring.LogFileEvents ?? [])
        {
            // Same rule for LogFileEvents; every new id comes from Guid.NewGuid, so it is random
            // and not derived from the entry.
            if (logFileEvent.ConfigurationId == Guid.Empty)
            {
                logFileEvent.ConfigurationId = Guid.NewGuid();
            }
        }
    }
}
