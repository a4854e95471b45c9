/*
 * Serves the action endpoints for monitored file locations: listing files, showing and saving the
 * threshold edit form, downloading one file, and showing or clearing the AI diagnostics state.
 * Each request first works out which protocol (SMB, FTP, SSH or NFS) a resource belongs to by
 * matching its application, category and resource names against the current monitoring settings.
 * It then calls that protocol's actions service and picks the matching template list. Results go
 * back in an ApiCollectionDto that carries the request URL and the assembly file version, and
 * failures are turned into a 500 whose collection error block holds the message. Reads fall back
 * to the category name when no configured resource matches, while Save relies on the
 * configured-resource lookup alone.
 */
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.FileFolder.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Logging;
using Gallerel.Agent.FileFolder.Models.Legacy;
using Gallerel.Agent.FileFolder.Models.ViewModels;
using Gallerel.Agent.FileFolder.Services;
using Gallerel.Agent.FileFolder.Services.Actions;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.SourceGenerators.ActionControllerBase;
using Flurl;
using Microsoft.Extensions.Options;
using System.Text;
using Gallerel.Libraries.Agent.Dtos.Mustache;

namespace Gallerel.Agent.FileFolder.Controllers
{
    /// <summary>
    /// Overrides the base controller's per-protocol view-model and save hooks and adds its own
    /// routes, several with Order -1 so they are matched before routes of equal template and
    /// default order.
    /// </summary>
    [ApiController]
    public class ActionsController : ActionsControllerGenerated
    {
        /// <summary>
        /// Used only to read the AI diagnostics category name when building the diagnostics details
        /// view.
        /// </summary>
        private readonly CategoryTypeService _categoryTypes;

        /// <summary>
        /// Result that the AI diagnostics details view reads; ClearAiDiagnostics instead writes to
        /// the instance bound to that action through [FromServices].
        /// </summary>
        private readonly AIDiagnosticsResult _aIDiagnosticsResult;
        /// <summary>
        /// Taken once from the options snapshot's Value in the constructor, so ClearAiDiagnostics
        /// sets ClearTime on the same object it then passes to SaveAsync.
        /// </summary>
        private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
        /// <summary>
        /// Read through CurrentValue at every lookup, so protocol resolution and category checks
        /// see settings changes without the controller being rebuilt.
        /// </summary>
        private readonly IOptionsMonitor<AgentSettingsModel> _agentSettings;
        /// <summary>
        /// One service per protocol; the switch statements below map each resolved protocol to
        /// exactly one of these four fields.
        /// </summary>
        private readonly SmbActionsService _smbActionsService;
        private readonly FtpActionsService _ftpActionsService;
        private readonly SshActionsService _sshActionsService;
        private readonly NfsActionsService _nfsActionsService;

        /// <summary>
        /// Put before the underlying message, separated by CRLF, when a list-files call fails, so
        /// the UI shows a fixed first line followed by the details.
        /// </summary>
        private const string ListFilesErrorPrefix = "There is a problem listing the files. Please check the diagnostics log files for more information.";

        /// <summary>
        /// Shared by the four save-edit methods: property names match whatever their case, and
        /// numbers sent as JSON strings, such as "30", are read as numbers.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptionsCaseInsensitive = new()
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };

        /// <summary>
        /// Stores the injected services; the AI diagnostics options are unwrapped here through
        /// Value so later methods all work on the same settings object.
        /// </summary>
        public ActionsController(
    ILogger<ActionsController> logger,
    CategoryTypeService categoryTypes,
    IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
    IOptionsMonitor<AgentSettingsModel> agentSettings,
    AIDiagnosticsResult aIDiagnosticsResult,
    SmbActionsService smbActionsService,
    FtpActionsService ftpActionsService,
    SshActionsService sshActionsService,
    NfsActionsService nfsActionsService)
    : base(logger)
        {
            _categoryTypes = categoryTypes;
            _aIDiagnosticsResult = aIDiagnosticsResult;
            _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
            _agentSettings = agentSettings;
            _smbActionsService = smbActionsService;
            _ftpActionsService = ftpActionsService;
            _sshActionsService = sshActionsService;
            _nfsActionsService = nfsActionsService;
        }

    /// <summary>
    /// Resets the AI diagnostics result to an OK, manually cleared state and persists the clear
    /// time through the protected settings service. On success it returns a collection with one
    /// empty item; any exception yields a plain-text 500 instead of the error envelope used
    /// elsewhere.
    /// </summary>
    [Route("clearaidiagnostics")]
    [HttpPost]
    public async Task<IActionResult> ClearAiDiagnostics([FromServices] AIDiagnosticsResult aIDiagnosticsResult, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        try
        {
            _logger.LogInformation("Clearing AI Diagnostics error state");

            // Mark the result as manually cleared
            aIDiagnosticsResult.IsManuallyCleared = true;
            // OK together with IsManuallyCleared makes the cleared state visible to whatever reads
            // this result next.
            aIDiagnosticsResult.StatusCode = ResourceStatusCodeDto.OK;
            aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
            // LastScanTimestamp is stamped in UTC, while ClearTime below uses local time with its
            // offset.
            aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

            // Store the clear time in settings so it persists across scans
            var clearTime = DateTimeOffset.Now;
            // The "O" round-trip format keeps fractional seconds and the UTC offset, so the stored
            // text can be parsed back to the same instant.
            _aiDiagnosticsSettingsModel.ClearTime = clearTime.ToString("O");

            // Must run after ClearTime is set, otherwise the persisted settings would not carry
            // the new clear time.
            await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);

            // The collection holds one item with an empty anonymous object, so a client that
            // expects at least one item still gets one.
            var response = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new() // Dummy item
                        {
                            Data = new { }
                        }
                    },
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())?.Location!).FileVersion ?? string.Empty,
                }
            };

            return Ok(response);
        }
        catch (Exception ex)
        {
            // The catch covers both the in-memory changes and the save, so a failed SaveAsync
            // still leaves the result object marked as cleared.
            _logger.LogError(ex, "Error clearing AI Diagnostics state");
            // Returns a plain string body, not an ApiCollectionDto, so callers must handle two 500
            // shapes from this controller.
            return StatusCode(500, "Failed to clear AI diagnostics state");
        }
    }

    /// <summary>
    /// Translates the UI category label to its API name, asks the base for actions, and when none
    /// are found returns the SMB actions for an empty or user-defined category. Example: "My
    /// Shares" is defined in settings and has no discovered actions, so the SMB set comes back; an
    /// unknown "Foo" gets an empty list.
    /// </summary>
    protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
    {
        // Map category names from UI (source types) to API (category names)
        categoryName = MapCategoryName(categoryName);

        var actions = base.GetActions(categoryName).ToList();

        // Discovered actions win outright; the SMB fallback is consulted only when this list is
        // empty.
        if (actions.Any())
            return actions;

        // If the automatic discovery finds nothing, fall back to the SMB defaults
        // for an empty category name or a user-defined category
        bool isEmptyOrUserDefined = string.IsNullOrEmpty(categoryName) || IsUserDefinedCategory(categoryName);

        // A user-defined category is matched case-insensitively by IsUserDefinedCategory, so "my
        // shares" and "My Shares" both get the SMB fallback.
        return isEmptyOrUserDefined ? base.GetActions("SMB") : Enumerable.Empty<ActionDto>();
    }

    /// <summary>
    /// Builds the edit form for a resource: the protocol comes from the read-side resolver, the
    /// view model from that protocol's hook, and the templates from the matching static list.
    /// </summary>
    [Route("Edit", Order = -1)]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> Edit(string resourceName, string categoryName = "", string applicationName = "")
    {
        // Uses the fallback resolver, so a resource that is not configured is still routed by its
        // category name, and to SMB when that name is not recognised.
        var protocol = ResolveDownloadSourceType(resourceName, categoryName, applicationName);
        object viewModel;
        List<string> templates;

        try
        {
            // The default arm covers Smb; ResolveDownloadSourceType never returns None, so no
            // other value reaches it.
            viewModel = protocol switch
            {
                ResolvedSourceType.Ftp => await GetFTPEditViewModelAsync(resourceName, applicationName),
                ResolvedSourceType.Ssh => await GetSSHEditViewModelAsync(resourceName, applicationName),
                ResolvedSourceType.Nfs => await GetNFSEditViewModelAsync(resourceName, applicationName),
                _ => await GetSMBEditViewModelAsync(resourceName, applicationName),
            };
        }
        catch (Exception ex)
        {
            // Only view-model failures are caught; template selection and response building below
            // run outside the try.
            return BuildErrorResponse(ex.Message);
        }

        // Must use the same protocol value as the view-model switch, so the view model and its
        // templates always belong to the same protocol.
        templates = protocol switch
        {
            ResolvedSourceType.Ftp => FtpEditTemplates,
            ResolvedSourceType.Ssh => SshEditTemplates,
            ResolvedSourceType.Nfs => NfsEditTemplates,
            _ => SmbEditTemplates,
        };

        // One item carries the view model; the false argument is passed straight through to the
        // base GetTemplates.
        return Ok(new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new() { Data = viewModel } },
                Template = GetTemplates(templates, false),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())?.Location!).FileVersion,
            },
        });
    }

    /// <summary>
    /// Lists a page of files for a resource, routed by protocol like Edit; failures become the
    /// error envelope so the page can show the message.
    /// </summary>
    [Route("ListFiles", Order = -1)]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> ListFiles(string resourceName, string categoryName = "", string applicationName = "")
    {
        // Every user-supplied value, including the full URL, goes through LogSanitizer before it
        // reaches the log.
        _logger.LogDebug("[ListFiles] entered. resourceName={ResourceName} categoryName={CategoryName} applicationName={ApplicationName} url={Url}",
            LogSanitizer.SanitizeForLogging(resourceName),
            LogSanitizer.SanitizeForLogging(categoryName),
            LogSanitizer.SanitizeForLogging(applicationName),
            LogSanitizer.SanitizeForLogging(HttpContext.Request.GetDisplayUrl()));

        // Resolved from the raw query values; unlike FileDownload, no URL decoding is applied here
        // first.
        var protocol = ResolveDownloadSourceType(resourceName, categoryName, applicationName);

        _logger.LogDebug("[ListFiles] resolved protocol={Protocol}", protocol);

        object viewModel;
        List<string> templates;

        try
        {
            // Each list hook rethrows failures as InvalidOperationException starting with
            // ListFilesErrorPrefix, so ex.Message in the catch already holds that fixed first
            // line.
            viewModel = protocol switch
            {
                ResolvedSourceType.Ftp => await GetFTPListFilesViewModelAsync(resourceName, applicationName),
                ResolvedSourceType.Ssh => await GetSSHListFilesViewModelAsync(resourceName, applicationName),
                ResolvedSourceType.Nfs => await GetNFSListFilesViewModelAsync(resourceName, applicationName),
                _ => await GetSMBListFilesViewModelAsync(resourceName, applicationName),
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[ListFiles] exception in view model retrieval");
            // Embed the error in the collection error block so the UI can display
            // the exception details rather than a generic error page.
            return BuildErrorResponse(ex.Message);
        }

        // The default arm again covers Smb, since the fallback resolver never yields None.
        templates = protocol switch
        {
            ResolvedSourceType.Ftp => FtpListFilesTemplates,
            ResolvedSourceType.Ssh => SshListFilesTemplates,
            ResolvedSourceType.Nfs => NfsListFilesTemplates,
            _ => SmbListFilesTemplates,
        };

        return Ok(new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new() { Data = viewModel } },
                Template = GetTemplates(templates, false),
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())?.Location!).FileVersion,
            },
        });
    }

    /// <summary>
    /// Returns one file as a Transfer item. The names and the identifier are URL-decoded before
    /// protocol resolution, and any service failure becomes a plain-text 500 that includes the
    /// identifier and the exception message.
    /// </summary>
    [Route("filedownload")]
    [HttpGet]
    public async Task<ActionResult<ApiCollectionDto>> FileDownload(string resourceName, string categoryName = "", string applicationName = "", string identifier = "")
    {
        // Logged before decoding, so the log shows the identifier exactly as it arrived.
        _logger.LogDebug("FileDownload called for {ResourceName}, file {Identifier}", LogSanitizer.SanitizeForLogging(resourceName), LogSanitizer.SanitizeForLogging(identifier));

        (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
        // Decoded with Flurl without treating '+' as a space: "a%20b+c" becomes "a b+c". A null or
        // empty identifier becomes string.Empty.
        identifier = UrlEncodedToString(identifier);

        try
        {
            // Routed after decoding, so the resolver compares the decoded names against settings.
            Transfer fileData = ResolveDownloadSourceType(resourceName, categoryName, applicationName) switch
            {
                ResolvedSourceType.Ftp =>
                    await _ftpActionsService.GetFileForDownloadAsync(resourceName, categoryName, applicationName, identifier),
                ResolvedSourceType.Ssh =>
                    await _sshActionsService.GetFileForDownloadAsync(resourceName, categoryName, applicationName, identifier),
                ResolvedSourceType.Nfs =>
                    await _nfsActionsService.GetFileForDownloadAsync(resourceName, categoryName, applicationName, identifier),
                _ => await _smbActionsService.GetFileForDownloadAsync(resourceName, categoryName, applicationName, identifier),
            };

            // The Transfer object goes back as the single item's data, untouched.
            var apiCollectionResult = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto> { new() { Data = fileData } },
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())?.Location!).FileVersion,
                },
            };

            return Ok(apiCollectionResult);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to download file {Identifier}", identifier);
            // The message joins the decoded identifier and the exception text in the response
            // body.
            return StatusCode(500, "Failed to download file: '" + identifier + "'. Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Saves edited thresholds. Routing here uses the strict resolver only, so a resource missing
    /// from settings is never treated as an SMB configuration. FTP, SSH and NFS rewrite
    /// CategoryName to their API name before calling the base Save, and any 500 string result from
    /// the base is turned into the error envelope.
    /// </summary>
    [Route("Save", Order = -1)]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        var resourceName = data.ResourceName;
        var categoryName = data.CategoryName;
        var applicationName = data.ApplicationName;

        // Determine correct save handler based on resource type, not just category name
        ResolvedSourceType resolvedType = ResolveSourceType(resourceName, categoryName, applicationName);

        switch (resolvedType)
        {
            case ResolvedSourceType.Smb:
                // SMB save wraps caught exceptions in a 500 error envelope instead of propagating them.
                return await FallbackSaveSMB(data);
            case ResolvedSourceType.Ftp:
                // FTP-specific save
                data.CategoryName = "FTP";
                // The request's category is overwritten, so whatever label the UI sent, the base
                // Save sees "FTP".
                var ftpResult = await base.Save(data);
                return WrapBaseError(ftpResult);
            case ResolvedSourceType.Ssh:
                // SSH-specific save
                data.CategoryName = "SSH";
                // Same rewrite for SSH: the base Save sees "SSH" whatever label arrived.
                var sshResult = await base.Save(data);
                return WrapBaseError(sshResult);
            case ResolvedSourceType.Nfs:
                // NFS-specific save
                data.CategoryName = "NFS";
                // Same rewrite for NFS before handing off to the base Save.
                var nfsResult = await base.Save(data);
                return WrapBaseError(nfsResult);
            default:
                // None arrives here: the UI label is translated, for example "FTP/FTPS" becomes
                // "FTP", and unknown names pass through unchanged to the base Save.
                data.CategoryName = MapCategoryName(categoryName);
                var result = await base.Save(data);
                return WrapBaseError(result);
        }
    }

    /// <summary>
    /// Translates UI labels to API category names by case-insensitive whole-string match; anything
    /// else is returned as is. Example: "sftp (ssh)" becomes "SSH", while "SMB" and "Backups" stay
    /// unchanged.
    /// </summary>
    private string MapCategoryName(string categoryName)
    {
        // Map from UI category names to API category names
        return categoryName switch
        {
            var c when string.Equals(c, "SMB/Windows", StringComparison.OrdinalIgnoreCase) => "SMB",
            var c when string.Equals(c, "FTP/FTPS", StringComparison.OrdinalIgnoreCase) => "FTP",
            var c when string.Equals(c, "SFTP (SSH)", StringComparison.OrdinalIgnoreCase) => "SSH",
            var c when string.Equals(c, "NFS", StringComparison.OrdinalIgnoreCase) => "NFS",
            _ => categoryName
        };
    }

    /// <summary>
    /// True when any configured category name equals the argument ignoring case; read from the
    /// current settings on each call.
    /// </summary>
    private bool IsUserDefinedCategory(string categoryName)
    {
        var settings = _agentSettings.CurrentValue;
        return settings.Monitoring.Categories.Any(c =>
            c.Name.Equals(categoryName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Used for read-only operations (list, download). Extends <see cref="ResolveSourceType"/>
    /// with a category-name fallback so browsing works even for resources whose location config
    /// is momentarily absent. Never use this for save/update operations — it would silently
    /// treat a missing resource as a new SMB configuration.
    /// </summary>
    private ResolvedSourceType ResolveDownloadSourceType(string resourceName, string categoryName, string applicationName)
    {
        // The strict, settings-based lookup always runs first; the category fallback applies only
        // when it finds nothing.
        var resolved = ResolveSourceType(resourceName, categoryName, applicationName);
        if (resolved != ResolvedSourceType.None)
            return resolved;

        // Fallback by category label: "NFS" or "nfs" gives Nfs, and an empty, user-defined or
        // unknown label gives Smb.
        return MapCategoryName(categoryName) switch
        {
            "FTP" => ResolvedSourceType.Ftp,
            "SSH" => ResolvedSourceType.Ssh,
            "NFS" => ResolvedSourceType.Nfs,
            _ => ResolvedSourceType.Smb,
        };
    }

    /// <summary>
    /// Resolves the application and category names to ids, then looks for a configured location
    /// with the same resource name and both ids. The lists are checked in the fixed order SMB
    /// folders, FTP, SSH, NFS, and the first match wins. Example: "Share1" appears in both Folders
    /// and FtpLocations under the same ids, so Smb is returned.
    /// </summary>
    private ResolvedSourceType ResolveSourceType(string resourceName, string categoryName, string applicationName)
    {
        var monitoringSettings = _agentSettings.CurrentValue.Monitoring;
        // A non-blank application name that matches no configured application stops resolution
        // with None; a blank name resolves to id 0.
        if (!TryResolveTargetId(monitoringSettings.Applications, applicationName, a => a.ApplicationId, a => a.Name, out var appId))
            return ResolvedSourceType.None;

        // The category name is resolved the same way as the application, with the same blank-to-0
        // rule.
        if (!TryResolveTargetId(monitoringSettings.Categories, categoryName, c => c.CategoryId, c => c.Name, out var catId))
            return ResolvedSourceType.None;

        // Resource names are compared ordinally, so "share1" does not match a configured "Share1".
        if (HasConfiguredResource(monitoringSettings.Folders, resourceName, appId, catId))
            return ResolvedSourceType.Smb;
        if (HasConfiguredResource(monitoringSettings.FtpLocations, resourceName, appId, catId))
            return ResolvedSourceType.Ftp;
        if (HasConfiguredResource(monitoringSettings.SshLocations, resourceName, appId, catId))
            return ResolvedSourceType.Ssh;
        if (HasConfiguredResource(monitoringSettings.NfsLocations, resourceName, appId, catId))
            return ResolvedSourceType.Nfs;

        // None tells callers that no configured location matched; the read paths then fall back to
        // the category name.
        return ResolvedSourceType.None;
    }

    /// <summary>
    /// Finds an item's id by name. A blank name succeeds with id 0. An exact-case match is
    /// preferred, then the first case-insensitive one. Example: items "Sales" (3) and "SALES" (7):
    /// "SALES" gives 7, while "sales" gives 3 because "Sales" comes first.
    /// </summary>
    private static bool TryResolveTargetId<T>(IEnumerable<T> items, string name, Func<T, int> idSelector, Func<T, string> nameSelector, out int targetId)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            targetId = 0;
            return true;
        }

        var item = items.FirstOrDefault(i => string.Equals(nameSelector(i), name, StringComparison.Ordinal))
                   ?? items.FirstOrDefault(i => string.Equals(nameSelector(i), name, StringComparison.OrdinalIgnoreCase));
        if (item is null)
        {
            targetId = 0;
            return false;
        }

        targetId = idSelector(item);
        return true;
    }

    /// <summary>
    /// True when a location has the exact resource name and both ids. Because blank names resolve
    /// to 0, a blank application or category only matches locations whose id is also 0.
    /// </summary>
    private static bool HasConfiguredResource<TConfiguration>(IEnumerable<TConfiguration> configurations, string resourceName, int applicationId, int categoryId)
        where TConfiguration : BaseLocationConfiguration
        => configurations.Any(configuration =>
            string.Equals(configuration.Name, resourceName, StringComparison.Ordinal) &&
            configuration.ApplicationId == applicationId &&
            configuration.CategoryId == categoryId);

    /// <summary>
    /// Turns a 500 ObjectResult whose value is a string into the error envelope; every other
    /// result, including a 500 with a non-string body, is returned unchanged.
    /// </summary>
    private ActionResult<ApiCollectionDto> WrapBaseError(ActionResult<ApiCollectionDto> result)
    {
        // Check if the result is a 500 error with a string value (our expected error response)
        if (result.Result is ObjectResult { StatusCode: 500, Value: string str })
        {
            return BuildErrorResponse(str);
        }
        return result;
    }

    /// <summary>
    /// Builds a collection with an empty item list and an error block with code "500", so the UI
    /// can show the message inside its normal layout; the HTTP status is also 500.
    /// </summary>
    private ObjectResult BuildErrorResponse(string errorMessage)
    {
        var errorResponse = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Error = new ErrorDto
                {
                    Code = "500",
                    Title = "Exception",
                    Message = errorMessage
                },
                Items = [],
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location!).FileVersion,
            }
        };

        return StatusCode(500, errorResponse);
    }

    /// <summary>
    /// Calls the SMB save directly instead of the base Save and wraps the outcome. A
    /// deserialization failure comes back as a 200 item with StatusOk false; a thrown exception
    /// becomes the error envelope.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> FallbackSaveSMB(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object viewModel;
        try
        {
            viewModel = await SaveSMBEditAsync(data);
        }
        catch (Exception ex)
        {
            return BuildErrorResponse(ex.Message);
        }

        return Ok(new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto> { new() { Data = viewModel } },
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())?.Location!).FileVersion,
            },
        });
    }

    /// <summary>
    /// Builds the AI diagnostics details view from the shared result and the settings. The analysis
    /// text is split into labelled sections, and status text, CSS class and icon are derived from
    /// the status code. Any failure returns an object with the same property names, so the template
    /// can still render it.
    /// </summary>
    protected override async Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
    {
        try
        {
            // The category name always comes from the category types service; the caller's
            // category is not used here.
            var categoryName = _categoryTypes.AiDiagnostics.Name;
            (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            _logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}", resourceName);

            // Check configuration
            var isConfigured = ValidateAIDiagnosticsConfiguration(_aiDiagnosticsSettingsModel);

            // Parse analysis to separate sections
            var (whatWentWrong, whyItMatters, nextSteps) = ParseAIAnalysis(_aIDiagnosticsResult.Analysis);

            var viewModel = new
            {
                StatusCode = _aIDiagnosticsResult.StatusCode,
                StatusText = GetStatusText(_aIDiagnosticsResult.StatusCode),
                StatusClass = GetStatusClass(_aIDiagnosticsResult.StatusCode),
                StatusIcon = GetStatusIcon(_aIDiagnosticsResult.StatusCode),
                LastScanTimestamp = _aIDiagnosticsResult.Timestamp,
                LastScanTimeAgo = _aIDiagnosticsResult.Timestamp == default ? "Never" : GetRelativeTime(_aIDiagnosticsResult.Timestamp),
                ScanIntervalSeconds = _aiDiagnosticsSettingsModel.IntervalInSeconds,
                IsConfigured = isConfigured,
                HasAnalysis = !string.IsNullOrEmpty(_aIDiagnosticsResult.Analysis),
                WhatWentWrong = whatWentWrong,
                WhyItMatters = whyItMatters,
                NextSteps = nextSteps,
                RawAnalysis = _aIDiagnosticsResult.Analysis ?? "No analysis available"
            };

            // No awaits happen inside the try, so Task.FromResult only lets the value flow through
            // the async signature.
            return await Task.FromResult(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting AI Diagnostics details");
            // Error-shaped view model: error status, the failure text in WhatWentWrong, the
            // exception message in RawAnalysis, and a fixed 300 for the interval.
            return new
            {
                StatusCode = ResourceStatusCodeDto.Error,
                StatusText = "Error",
                StatusClass = "error",
                StatusIcon = "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                LastScanTimestamp = DateTime.UtcNow,
                LastScanTimeAgo = "Error",
                ScanIntervalSeconds = 300,
                IsConfigured = false,
                HasAnalysis = false,
                WhatWentWrong = "Failed to load AI diagnostics details",
                WhyItMatters = string.Empty,
                NextSteps = string.Empty,
                RawAnalysis = "Error: " + ex.Message
            };
        }
    }

    /// <summary>
    /// URL-decodes the three names and returns them in the same order; callers deconstruct the
    /// tuple back into their own variables.
    /// </summary>
    private (string resourceName, string categoryName, string applicationName) ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        // StandardUrlEncoded turns null and empty into string.Empty, so these checks receive
        // decoded strings, and an empty argument passes them.
        ArgumentNullException.ThrowIfNull(resourceName, "Argument for 'resourceName' is missing.");
        ArgumentNullException.ThrowIfNull(categoryName, "Argument for 'categoryName' is missing.");
        ArgumentNullException.ThrowIfNull(applicationName, "Argument for 'applicationName' is missing.");

        return (resourceName, categoryName, applicationName);
    }

    private (string resourceName, string categoryName, string applicationName) StandardUrlEncoded(string resourceName, string categoryName, string applicationName)
    {
        // Each name is decoded on its own through the same helper, so the null and empty handling
        // is identical for all three.
        resourceName = UrlEncodedToString(resourceName);
        categoryName = UrlEncodedToString(categoryName);
        applicationName = UrlEncodedToString(applicationName);

        return (resourceName, categoryName, applicationName);
    }

    /// <summary>
    /// Decodes percent escapes with Flurl, leaving '+' as is; null and empty both return
    /// string.Empty, so callers never get null back.
    /// </summary>
    private static string UrlEncodedToString(string encodedString)
    {
        return !string.IsNullOrEmpty(encodedString)
            ? Flurl.Url.Decode(encodedString, false)
            : string.Empty;
    }

    /// <summary>
    /// True only when diagnostics are enabled, a deployment or model is named, and the provider's
    /// required fields are set. A null provider counts as "azure", and names are lowercased first.
    /// Example: Provider "Ollama" with an Endpoint and no ApiKey gives true; "openai" with no
    /// ApiKey gives false; an unlisted provider gives false.
    /// </summary>
    private bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
    {
        if (!settings.Enabled)
            return false;

        if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
            return false;

        var provider = settings.Provider?.ToLowerInvariant() ?? "azure";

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
    /// Splits the analysis into three sections by label lines such as "Problem:", "Impact:" or
    /// "Next steps:". Text after a label's colon starts the section, following lines join it, and
    /// each new label stores the previous buffer. Example: "Problem: disk full\nImpact: backups
    /// stop\nNext steps: free space\ncheck quota" gives "disk full", "backups stop", and "free
    /// space" and "check quota" joined by Environment.NewLine.
    /// </summary>
    private (string whatWentWrong, string whyItMatters, string nextSteps) ParseAIAnalysis(string analysis)
    {
        if (string.IsNullOrEmpty(analysis))
            return (string.Empty, string.Empty, string.Empty);

        // Splitting on '\n' leaves any '\r' on the line; the Trim below removes it. Lines holding
        // only spaces survive the split and add blank lines to an open section.
        var lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        var whatWentWrong = string.Empty;
        var whyItMatters = string.Empty;
        var nextSteps = string.Empty;

        var currentSection = string.Empty;
        var sb = new StringBuilder();

        foreach (var line in lines)
        {
            var trimmedLine = line.Trim();

            // Label matching ignores case and needs the label at the line start after trimming. A
            // repeated label overwrites that section's earlier content when flushed.
            if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(currentSection))
                    SetSection(currentSection, sb.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                currentSection = "what";
                sb.Clear();
                // IndexOf finds the label's own colon first, so "Issue: path C:\x" keeps "path
                // C:\x".
                sb.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (trimmedLine.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
                     trimmedLine.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(currentSection))
                    SetSection(currentSection, sb.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                currentSection = "why";
                sb.Clear();
                sb.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (trimmedLine.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase) ||
                     trimmedLine.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase) ||
                     trimmedLine.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(currentSection))
                    SetSection(currentSection, sb.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                currentSection = "next";
                sb.Clear();
                sb.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (!string.IsNullOrEmpty(currentSection))
            {
                // A continuation line is kept verbatim after trimming, including an empty line
                // when the source line held only whitespace.
                sb.AppendLine(trimmedLine);
            }
            else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmedLine))
            {
                // If no label found, assume it's the "what went wrong" section
                currentSection = "what";
                sb.AppendLine(trimmedLine);
            }
        }

        // Set the final section
        if (!string.IsNullOrEmpty(currentSection))
            SetSection(currentSection, sb.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);

        // A section with no label line stays string.Empty in the returned tuple.
        return (whatWentWrong, whyItMatters, nextSteps);
    }

    /// <summary>
    /// Maps status codes to display words; values outside the four named codes show "Unknown".
    /// </summary>
    private string GetStatusText(ResourceStatusCodeDto statusCode) => statusCode switch
    {
        ResourceStatusCodeDto.OK => "Healthy",
        ResourceStatusCodeDto.Warning => "Warning",
        ResourceStatusCodeDto.Error => "Error",
        ResourceStatusCodeDto.Unavailable => "Unavailable",
        _ => "Unknown"
    };

    /// <summary>
    /// Writes content into the section named by the key; any key other than "what", "why" or "next"
    /// is ignored.
    /// </summary>
    private void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
    {
        switch (section)
        {
            case "what": whatWentWrong = content; break;
            case "why": whyItMatters = content; break;
            case "next": nextSteps = content; break;
        }
    }

    /// <summary>
    /// Only OK and Warning get their own CSS class; Error, Unavailable and any other value all
    /// render as "error".
    /// </summary>
    private string GetStatusClass(ResourceStatusCodeDto statusCode) => statusCode switch
    {
        ResourceStatusCodeDto.OK => "healthy",
        ResourceStatusCodeDto.Warning => "warning",
        _ => "error"
    };

    /// <summary>
    /// Returns icon HTML for the status; Unavailable and unknown codes share the question-circle
    /// icon.
    /// </summary>
    private string GetStatusIcon(ResourceStatusCodeDto statusCode) => statusCode switch
    {
        ResourceStatusCodeDto.OK => "<i class=\"fas fa-fw fa-check-circle\"></i>",
        ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
        ResourceStatusCodeDto.Error => "<i class=\"fas fa-fw fa-times-circle\"></i>",
        ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
        _ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
    };

    /// <summary>
    /// Expects a UTC timestamp, since it is compared with UtcNow. Counts are truncated: 90 minutes
    /// gives "1 hour ago", and 59.9 minutes gives "59 minutes ago". From 7 days on, the absolute
    /// "MMM dd, yyyy HH:mm" form in invariant culture is used, and a future timestamp gives "Just
    /// now".
    /// </summary>
    private string GetRelativeTime(DateTime timestamp)
    {
        var timeSpan = DateTime.UtcNow - timestamp;

        if (timeSpan.TotalMinutes < 1)
            return "Just now";
        if (timeSpan.TotalMinutes < 60)
            return $"{(int)timeSpan.TotalMinutes} minute{((int)timeSpan.TotalMinutes == 1 ? "" : "s")} ago";
        if (timeSpan.TotalHours < 24)
            return $"{(int)timeSpan.TotalHours} hour{((int)timeSpan.TotalHours == 1 ? "" : "s")} ago";
        if (timeSpan.TotalDays < 7)
            return $"{(int)timeSpan.TotalDays} day{((int)timeSpan.TotalDays == 1 ? "" : "s")} ago";

        return timestamp.ToString("MMM dd, yyyy HH:mm", CultureInfo.InvariantCulture);
    }

    #region Legacy Conversion Methods - FTP

    /// <summary>
    /// FTP list page. The category always comes from the query string, defaulting to "FTP/FTPS",
    /// while an empty resource or application argument is filled from the query. One page of 25
    /// entries is requested, and failures are rethrown with the list-files prefix and the original
    /// exception as inner.
    /// </summary>
    protected override async Task<object> GetFTPListFilesViewModelAsync(string resourceName, string applicationName)
    {
        var categoryName = HttpContext.Request.Query["categoryName"].ToString();
        if (string.IsNullOrEmpty(categoryName)) categoryName = "FTP/FTPS";

        if (string.IsNullOrEmpty(applicationName))
            applicationName = HttpContext.Request.Query["applicationName"].ToString();

        if (string.IsNullOrEmpty(resourceName))
            resourceName = HttpContext.Request.Query["resourceName"].ToString();

        // Get the pagination for actions.
        _ = int.TryParse(HttpContext.Request.Query["page"], out var pagingIndex);

        try
        {
            FilesDetailsViewModel viewModel = await _ftpActionsService.GetListFilesViewModelAsync(resourceName, categoryName, applicationName, pagingIndex, 25);

            return viewModel;
        }
        catch (Exception ex)
        {
            // The message is the fixed prefix, CRLF, then the inner message; ListFiles passes it
            // to the UI as is.
            throw new InvalidOperationException(ListFilesErrorPrefix + "\r\n" + ex.Message, ex);
        }
    }

    /// <summary>
    /// FTP edit form: only the category is read from the query, and exceptions propagate to Edit's
    /// catch.
    /// </summary>
    protected override async Task<object> GetFTPEditViewModelAsync(string resourceName, string applicationName)
    {
        var categoryName = HttpContext.Request.Query["categoryName"].ToString();
        if (string.IsNullOrEmpty(categoryName)) categoryName = "FTP/FTPS";

        FilesDetailsViewModel viewModel = await _ftpActionsService.GetEditViewModelAsync(resourceName, categoryName, applicationName);

        return viewModel;
    }

    #endregion

    #region Legacy Conversion Methods - SSH

    /// <summary>
    /// SSH list page, built like the FTP one with "SFTP (SSH)" as the default category and a page
    /// size of 25.
    /// </summary>
    protected override async Task<object> GetSSHListFilesViewModelAsync(string resourceName, string applicationName)
    {
        var categoryName = HttpContext.Request.Query["categoryName"].ToString();
        if (string.IsNullOrEmpty(categoryName)) categoryName = "SFTP (SSH)";

        if (string.IsNullOrEmpty(applicationName))
            applicationName = HttpContext.Request.Query["applicationName"].ToString();

        if (string.IsNullOrEmpty(resourceName))
            resourceName = HttpContext.Request.Query["resourceName"].ToString();

        // Get the pagination for actions.
        _ = int.TryParse(HttpContext.Request.Query["page"], out var pagingIndex);

        try
        {
            FilesDetailsViewModel viewModel = await _sshActionsService.GetListFilesViewModelAsync(resourceName, categoryName, applicationName, pagingIndex, 25);

            return viewModel;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(ListFilesErrorPrefix + "\r\n" + ex.Message, ex);
        }
    }

    /// <summary>
    /// SSH edit form: empty resource and application arguments are filled from the query before the
    /// service is called.
    /// </summary>
    protected override async Task<object> GetSSHEditViewModelAsync(string resourceName, string applicationName)
    {
        var categoryName = HttpContext.Request.Query["categoryName"].ToString();
        if (string.IsNullOrEmpty(categoryName)) categoryName = "SFTP (SSH)";

        if (string.IsNullOrEmpty(applicationName))
            applicationName = HttpContext.Request.Query["applicationName"].ToString();

        if (string.IsNullOrEmpty(resourceName))
            resourceName = HttpContext.Request.Query["resourceName"].ToString();

        FilesDetailsViewModel viewModel = await _sshActionsService.GetEditViewModelAsync(resourceName, categoryName, applicationName);

        return viewModel;
    }

    /// <summary>
    /// Delegates to the edit save, so both entry points share one code path.
    /// </summary>
    protected override async Task<object> SaveSSHAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object result = await SaveSSHEditAsync(data);

        return result;
    }

    /// <summary>
    /// Null-checks the request and its Data, decodes the names, then reads the edited settings from
    /// the string form of Data. A JSON literal null returns a StatusOk false result; malformed JSON
    /// throws a JsonException out of this method.
    /// </summary>
    protected override async Task<object> SaveSSHEditAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        ArgumentNullException.ThrowIfNull(data, nameof(data));
        ArgumentNullException.ThrowIfNull(data.Data);

        _logger.LogDebug("SaveSSHEditAsync called for resource {ResourceName}", data.ResourceName);

        (string resourceName, string categoryName, string applicationName) = ValidateArgsAndConnection(data.ResourceName, data.CategoryName, data.ApplicationName);

        // Get the potential edited data.
        var editedSettings = JsonSerializer.Deserialize<SaveConfigurationDto>(data.Data.ToString()!, _jsonOptionsCaseInsensitive);
        if (editedSettings == null)
        {
            return new ExecutedActionResultViewModel() { StatusOk = false, Message = "Failed to deserialize configuration data." };
        }

        // The decoded names and the parsed settings go straight to the SSH service, and its result
        // is returned unchanged.
        ExecutedActionResultViewModel result = await _sshActionsService.SaveThresholdsAsync(resourceName, categoryName, applicationName, editedSettings);

        return result;
    }
    #endregion

    #region Legacy Conversion Methods - SMB

    /// <summary>
    /// SMB edit form, with "SMB/Windows" as the default category and the same query fallbacks as
    /// SSH.
    /// </summary>
    protected override async Task<object> GetSMBEditViewModelAsync(string resourceName, string applicationName)
    {
        var categoryName = HttpContext.Request.Query["categoryName"].ToString();
        if (string.IsNullOrEmpty(categoryName)) categoryName = "SMB/Windows";

        if (string.IsNullOrEmpty(applicationName))
            applicationName = HttpContext.Request.Query["applicationName"].ToString();

        if (string.IsNullOrEmpty(resourceName))
            resourceName = HttpContext.Request.Query["resourceName"].ToString();

        FilesDetailsViewModel viewModel = await _smbActionsService.GetEditViewModelAsync(resourceName, categoryName, applicationName);

        return viewModel;
    }

    /// <summary>
    /// Entry point that logs and delegates to the edit save.
    /// </summary>
    protected override async Task<object> SaveSMBAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        _logger.LogDebug("SaveSMBAsync called");
        object result = await SaveSMBEditAsync(data);

        return result;
    }

    /// <summary>
    /// Also called directly by FallbackSaveSMB, so its null-result and exception behaviour sets
    /// what Save returns for SMB resources.
    /// </summary>
    protected override async Task<object> SaveSMBEditAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        ArgumentNullException.ThrowIfNull(data, nameof(data));
        ArgumentNullException.ThrowIfNull(data.Data);

        _logger.LogDebug("SaveSMBEditAsync called for resource {ResourceName}", data.ResourceName);

        (string resourceName, string categoryName, string applicationName) = ValidateArgsAndConnection(data.ResourceName, data.CategoryName, data.ApplicationName);

        // Get the potential edited data.
        var editedSettings = JsonSerializer.Deserialize<SaveConfigurationDto>(data.Data.ToString()!, _jsonOptionsCaseInsensitive);
        if (editedSettings == null)
        {
            return new ExecutedActionResultViewModel() { StatusOk = false, Message = "Failed to deserialize configuration data." };
        }

        // The SMB service receives the decoded names and parsed settings; its result goes back
        // unchanged.
        ExecutedActionResultViewModel result = await _smbActionsService.SaveThresholdsAsync(resourceName, categoryName, applicationName, editedSettings);

        return result;
    }

    #endregion

    #region Legacy Conversion Methods - FTP Save

    /// <summary>
    /// Delegates to the FTP edit save.
    /// </summary>
    protected override async Task<object> SaveFTPAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object result = await SaveFTPEditAsync(data);

        return result;
    }

    /// <summary>
    /// Same sequence as the other save-edit methods, handing the parsed settings to the FTP
    /// service.
    /// </summary>
    protected override async Task<object> SaveFTPEditAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        ArgumentNullException.ThrowIfNull(data, nameof(data));
        ArgumentNullException.ThrowIfNull(data.Data);

        (string resourceName, string categoryName, string applicationName) = ValidateArgsAndConnection(data.ResourceName, data.CategoryName, data.ApplicationName);

        // Get the potential edited data.
        var editedSettings = JsonSerializer.Deserialize<SaveConfigurationDto>(data.Data.ToString()!, _jsonOptionsCaseInsensitive);
        if (editedSettings == null)
        {
            return new ExecutedActionResultViewModel() { StatusOk = false, Message = "Failed to deserialize configuration data." };
        }

        ExecutedActionResultViewModel result = await _ftpActionsService.SaveThresholdsAsync(resourceName, categoryName, applicationName, editedSettings);

        return result;
    }

    #endregion

    #region Legacy Conversion Methods - NFS

    /// <summary>
    /// Delegates to the NFS edit save.
    /// </summary>
    protected override async Task<object> SaveNFSAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        object result = await SaveNFSEditAsync(data);

        return result;
    }

    /// <summary>
    /// Same sequence as the other save-edit methods, handing the parsed settings to the NFS
    /// service.
    /// </summary>
    protected override async Task<object> SaveNFSEditAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
    {
        ArgumentNullException.ThrowIfNull(data, nameof(data));
        ArgumentNullException.ThrowIfNull(data.Data);

        (string resourceName, string categoryName, string applicationName) = ValidateArgsAndConnection(data.ResourceName, data.CategoryName, data.ApplicationName);

        // Get the edited data
        var editedSettings = JsonSerializer.Deserialize<SaveConfigurationDto>(data.Data.ToString()!, _jsonOptionsCaseInsensitive);
        if (editedSettings == null)
        {
            return new ExecutedActionResultViewModel() { StatusOk = false, Message = "Failed to deserialize configuration data." };
        }

        ExecutedActionResultViewModel result = await _nfsActionsService.SaveThresholdsAsync(resourceName, categoryName, applicationName, editedSettings);

        return result;
    }

    /// <summary>
    /// SMB list page. It is the only list hook that also turns a query category of "SMB" into
    /// "SMB/Windows". On failure, SmbAuthenticationErrorText builds the message after the
    /// list-files prefix.
    /// </summary>
    protected override async Task<object> GetSMBListFilesViewModelAsync(string resourceName, string applicationName)
    {
        var categoryName = HttpContext.Request.Query["categoryName"].ToString();
        if (string.IsNullOrEmpty(categoryName) || categoryName.Equals("SMB", StringComparison.OrdinalIgnoreCase))
            categoryName = "SMB/Windows";

        if (string.IsNullOrEmpty(applicationName))
            applicationName = HttpContext.Request.Query["applicationName"].ToString();

        if (string.IsNullOrEmpty(resourceName))
            resourceName = HttpContext.Request.Query["resourceName"].ToString();

        // As in the other list hooks, a missing or invalid page number becomes 0.
        _ = int.TryParse(HttpContext.Request.Query["page"], out var pagingIndex);

        try
        {
            FilesDetailsViewModel viewModel = await _smbActionsService.GetListFilesViewModelAsync(resourceName, categoryName, applicationName, pagingIndex, 25);

            return viewModel;
        }
        catch (Exception ex)
        {
            // Provide more context for common NTLM authentication errors
            var enhancedMessage = SmbAuthenticationErrorText.DescribeFailure(ex);

            throw new InvalidOperationException(ListFilesErrorPrefix + "\r\n" + enhancedMessage, ex);
        }
    }

    /// <summary>
    /// NFS edit form, with "NFS" as the default category and the usual query fallbacks.
    /// </summary>
    protected override async Task<object> GetNFSEditViewModelAsync(string resourceName, string applicationName)
    {
        var categoryName = HttpContext.Request.Query["categoryName"].ToString();
        if (string.IsNullOrEmpty(categoryName)) categoryName = "NFS";

        if (string.IsNullOrEmpty(applicationName))
            applicationName = HttpContext.Request.Query["applicationName"].ToString();

        if (string.IsNullOrEmpty(resourceName))
            resourceName = HttpContext.Request.Query["resourceName"].ToString();

        FilesDetailsViewModel viewModel = await _nfsActionsService.GetEditViewModelAsync(resourceName, categoryName, applicationName);

        return viewModel;
    }

    /// <summary>
    /// NFS list page with 25 entries per page; failure text is built by the same
    /// SmbAuthenticationErrorText helper used for SMB.
    /// </summary>
    protected override async Task<object> GetNFSListFilesViewModelAsync(string resourceName, string applicationName)
    {
        var categoryName = HttpContext.Request.Query["categoryName"].ToString();
        if (string.IsNullOrEmpty(categoryName)) categoryName = "NFS";

        if (string.IsNullOrEmpty(applicationName))
            applicationName = HttpContext.Request.Query["applicationName"].ToString();

        if (string.IsNullOrEmpty(resourceName))
            resourceName = HttpContext.Request.Query["resourceName"].ToString();

        _ = int.TryParse(HttpContext.Request.Query["page"], out var pagingIndex);

        try
        {
            FilesDetailsViewModel viewModel = await _nfsActionsService.GetListFilesViewModelAsync(resourceName, categoryName, applicationName, pagingIndex, 25);

            return viewModel;
        }
        catch (Exception ex)
        {
            var enhancedMessage = SmbAuthenticationErrorText.DescribeFailure(ex);

            throw new InvalidOperationException(ListFilesErrorPrefix + "\r\n" + enhancedMessage, ex);
        }
    }

    #endregion

    #region StaticLists

    /// <summary>
    /// Template names passed in this order to GetTemplates for the FTP edit form; the lists differ
    /// only in the protocol prefix and the final view name.
    /// </summary>
    private static readonly List<string> FtpEditTemplates = new()
    {
        "_CommonScripts",
        "_Exception",
        "_Execute",
        "_CommonScripts",
        "#FTP_Scripts",
        "#FTP_Header",
        "FTP_Edit"
    };

    /// <summary>
    /// FTP list-files templates: the same shape as the edit list, ending with the list view.
    /// </summary>
    private static readonly List<string> FtpListFilesTemplates = new()
    {
        "_CommonScripts",
        "_Exception",
        "_Execute",
        "_CommonScripts",
        "#FTP_Scripts",
        "#FTP_Header",
        "FTP_ListFiles"
    };

    /// <summary>
    /// SSH edit-form templates.
    /// </summary>
    private static readonly List<string> SshEditTemplates = new()
    {
        "_CommonScripts",
        "_Exception",
        "_Execute",
        "_CommonScripts",
        "#SSH_Scripts",
        "#SSH_Header",
        "SSH_Edit"
    };

    /// <summary>
    /// SSH list-files templates.
    /// </summary>
    private static readonly List<string> SshListFilesTemplates = new()
    {
        "_CommonScripts",
        "_Exception",
        "_Execute",
        "_CommonScripts",
        "#SSH_Scripts",
        "#SSH_Header",
        "SSH_ListFiles"
    };

    /// <summary>
    /// NFS edit-form templates.
    /// </summary>
    private static readonly List<string> NfsEditTemplates = new()
    {
        "_CommonScripts",
        "_Exception",
        "_Execute",
        "_CommonScripts",
        "#NFS_Scripts",
        "#NFS_Header",
        "NFS_Edit"
    };

    /// <summary>
    /// NFS list-files templates.
    /// </summary>
    private static readonly List<string> NfsListFilesTemplates = new()
    {
        "_CommonScripts",
        "_Exception",
        "_Execute",
        "_CommonScripts",
        "#NFS_Scripts",
        "#NFS_Header",
        "NFS_ListFiles"
    };

    /// <summary>
    /// SMB edit-form templates, also used when Edit resolves to its default arm.
    /// </summary>
    private static readonly List<string> SmbEditTemplates = new()
    {
        "_CommonScripts",
        "_Exception",
        "_Execute",
        "_CommonScripts",
        "#SMB_Scripts",
        "#SMB_Header",
        "SMB_Edit"
    };

    /// <summary>
    /// SMB list-files templates, also used when ListFiles resolves to its default arm.
    /// </summary>
    private static readonly List<string> SmbListFilesTemplates = new()
    {
        "_CommonScripts",
        "_Exception",
        "_Execute",
        "_CommonScripts",
        "#SMB_Scripts",
        "#SMB_Header",
        "SMB_ListFiles"
    };

    #endregion
}
}
