/*
 * Turns content-file monitor messages into entries in Resources. ProcessAsync routes each message:
 * it ignores messages without content-file data, records the initial-collection marker, removes an
 * entry on a delete request, and otherwise builds a resource and upserts it. ProcessContentFile
 * chooses the status in a fixed order: missing configuration gives Unknown (code 2), a collection
 * error gives Critical (code 3), any content match gives Critical (code 1), and anything else
 * gives Ok (code 0). If an exception is thrown while the resource is built or stored, it is logged
 * and an Unknown entry with the exception text is stored instead.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Services;
using Gallerel.Agent.LogFileParser.Settings;

namespace Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring;

/// <summary>
/// Monitor Data processor for <see cref="Enums.SourceType.ContentFile"/>.
/// </summary>
public class ContentFileMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<ContentFileMonitorDataProcessor> _logger;
    private readonly IOptionsMonitor<AgentSettingsModel> _agentSettings;

    /// <summary>
    /// Gets the message type category this class handles
    /// </summary>
    public SourceType HandledType => SourceType.ContentFile;
    /// <summary>
    /// Starts false and becomes true only when the marker message arrives; nothing here resets it.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }

    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ContentFileMonitorDataProcessor"/> class.
    /// </summary>
    public ContentFileMonitorDataProcessor(ILogger<ContentFileMonitorDataProcessor> logger, IOptionsMonitor<AgentSettingsModel> agentSettings, CategoryTypeService categoryTypes)
    {
        _logger = logger;
        _agentSettings = agentSettings;
    }

    /// <summary>
    /// Processes a content file message and updates the resource status.
    /// </summary>
    /// <param name="message">The message containing content file monitoring data.</param>
    /// <param name="token">Cancellation token for async operation.</param>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Messages for other sources carry no ContentFileType and are skipped without logging.
        if (message.ContentFileType == null)
        {
            return Task.CompletedTask;
        }

        // Handle initial collection complete event
        if (message.ContentFileType?.InitialCollectionComplete == true)
        {
            _logger.LogDebug("Initial collection complete for Log File Parser, Content File Type ");
            this.InitialProsessingComplete = true;
            return Task.CompletedTask;
        }

        // A delete returns before the CollectedData check, but HandleResourceDeletion still reads
        // CollectedData.ResourceName, so delete messages must carry it.
        if (message.ContentFileType?.Delete == true)
        {
            HandleResourceDeletion(message.ContentFileType);
            return Task.CompletedTask;
        }

        if (message.ContentFileType == null)
        {
            _logger.LogWarning("Received MonitorUnionType with null ContentFileType");
            return Task.CompletedTask;
        }

        var contentFileMonitoring = message.ContentFileType;

        // A message with no collected data leaves the stored entry unchanged.
        if (contentFileMonitoring?.CollectedData == null)
        {
            return Task.CompletedTask;
        }

        try
        {
            var resource = ProcessContentFile(message);

            AddOrUpdate(resource);

            _logger.LogDebug(
                "Resource '{ResourceName}' processed: Status={Status}, LogText={LogText}",
                resource.Name,
                resource.StatusCode,
                resource.LogText);
        }
        catch (Exception ex)
        {
            // The fallback entry uses the same name, application and category key as a normal
            // entry, so it replaces the previous status for this file. Its ErrorCode is set to 0
            // directly, without going through CreateResource.
            _logger.LogError(ex, "Failed to process Content file data for {FileName}", contentFileMonitoring.CollectedData.ResourceName);

            // Add unknown status for error cases
            var unknownResource = new Resource
            {
                Name = contentFileMonitoring.CollectedData.ResourceName,
                Description = string.Empty,
                CategoryId = CategoryTypeService.ContentFile.CategoryId,
                Application = contentFileMonitoring.Application.Name,
                ApplicationDescription = contentFileMonitoring.Application.Description ?? string.Empty,
                StatusCode = ResourceStatusCodeDto.Unknown,
                LogText = ex.Message,
                ErrorCode = 0
            };

            AddOrUpdate(unknownResource);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Processes content file data to determine resource status based on the content matches.
    /// </summary>
    /// <param name="message">The message containing content file monitoring data.</param>
    /// <returns>A resource representing the content file status.</returns>
    private Resource ProcessContentFile(MonitorUnionType message)
    {
        var contentFileData = message.ContentFileType!.CollectedData;

        // Find configuration for this log file
        var logFileConfig = FindLogFileConfiguration(message.ContentFileType!.Application.ApplicationId, contentFileData.ResourceName);
        // A configuration entry must match the application id and the name and be Enabled; a
        // disabled entry also ends up here as Unknown with code 2.
        if (logFileConfig == null)
        {
            return CreateResource(contentFileData.ResourceName, string.Empty, CategoryTypeService.ContentFile.CategoryId, ResourceStatusCodeDto.Unknown, $"Configuration not found for ContentFile '{contentFileData.ResourceName}'", message, 2);
        }

        // Error during collection
        if (!string.IsNullOrEmpty(contentFileData.ErrorMessage))
        {
            // A collection error is checked before content matches, so it wins even if matches
            // were also collected. A null ExceptionType produces text such as "Collection error
            // (Unknown): ...".
            var exceptionTypeString = contentFileData.ExceptionType?.ToString() ?? "Unknown";
            return CreateResource(contentFileData.ResourceName, logFileConfig.Description, CategoryTypeService.ContentFile.CategoryId, ResourceStatusCodeDto.Critical, $"Collection error ({exceptionTypeString}): {contentFileData.ErrorMessage}", message, 3);
        }

        // Content match found (error)
        var contentMatchCount = contentFileData.ContentMatches.Count;
        if (contentMatchCount > 0)
        {
            var firstLogEvent = contentFileData.ContentMatches.First();

            var resourceStatusCodeDto = ResourceStatusCodeDto.Critical;

            // Error
            var logText = $"Error found in line #{firstLogEvent.LineNumber} in the Log file '{Path.GetFileName(firstLogEvent.FilePath)}'";

            // The status here is always Critical, so the conditional always evaluates to error
            // code 1.
            return CreateResource(contentFileData.ResourceName, logFileConfig.Description, CategoryTypeService.ContentFile.CategoryId, resourceStatusCodeDto, logText, message, errorCode: resourceStatusCodeDto == ResourceStatusCodeDto.Ok ? 0 : 1);
        }

        // All good
        return CreateResource(contentFileData.ResourceName, logFileConfig.Description, CategoryTypeService.ContentFile.CategoryId, ResourceStatusCodeDto.Ok, string.Empty, message, errorCode: 0);
    }

    /// <summary>
    /// Creates a Resource with common properties.
    /// </summary>
    private Resource CreateResource(string resourceName, string resourceDescription, int categoryId, ResourceStatusCodeDto statusCode, string logText, MonitorUnionType message, int errorCode)
    {
        // ErrorCode is forced to 0 whenever the status is Ok, whatever errorCode was passed; any
        // other status casts errorCode to uint.
        return new Resource
        {
            Name = resourceName,
            Description = resourceDescription ?? string.Empty,
            CategoryId = categoryId,
            Application = message.ContentFileType!.Application.Name,
            ApplicationDescription = message.ContentFileType!.Application.Description ?? string.Empty,
            StatusCode = statusCode,
            LogText = logText,
            ErrorCode = statusCode == ResourceStatusCodeDto.Ok ? 0 : (uint)errorCode
        };
    }

    /// <summary>
    /// Finds the configuration for a resource.
    /// </summary>
    private LogFileParser.Models.Settings.LogFileParser.LogFile? FindLogFileConfiguration(int applicationId, string name)
    {
        // Reads the current settings on every message, so edits to the log-file list apply to the
        // next message. A missing Monitoring section or LogFiles list returns null, which
        // ProcessContentFile reports as Unknown. If several entries match, the first one is used.
        var logFiles = _agentSettings.CurrentValue.Monitoring?.LogFiles;
        if (logFiles == null)
        {
            return null;
        }

        return logFiles.FirstOrDefault(lf =>
            lf.ApplicationId == applicationId &&
            lf.Name == name &&
            lf.Enabled);
    }

    /// <summary>
    /// Adds or updates a resource in the collection.
    /// </summary>
    /// <param name="resource">The resource to add or update.</param>
    private void AddOrUpdate(Resource resource)
    {
        ArgumentNullException.ThrowIfNull(resource);

        // Entries are keyed by name, application and category, so the same file name under two
        // applications is kept as two separate entries.
        this.Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application && r.CategoryId == resource.CategoryId);
    }

    /// <summary>
    /// Uses the same key as AddOrUpdate, so it removes exactly the entry that an upsert would have
    /// replaced. A count of 0, for example a delete arriving before any data, is only logged as a
    /// warning.
    /// </summary>
    private void HandleResourceDeletion(ContentFileMonitorUnionType contentFileMonitoring)
    {
        // Find existing resource (resource name + application combination)
        var count = this.Resources.RemoveAll(r => r.Name == contentFileMonitoring.CollectedData.ResourceName
            && r.Application == contentFileMonitoring.Application.Name
            && r.CategoryId == CategoryTypeService.ContentFile.CategoryId);

        if (count == 0)
        {
            _logger.LogWarning("ContentFile: Deletion requested, but resource was not found in the list");
            return;
        }

        _logger.LogDebug("ContentFile: Removed '{ContentFileName}' (resource no longer exists)", contentFileMonitoring.CollectedData.ResourceName);
    }
}
