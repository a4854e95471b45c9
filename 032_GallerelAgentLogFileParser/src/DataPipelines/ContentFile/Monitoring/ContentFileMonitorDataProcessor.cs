/*
 * Turns content-file messages from the channel into monitored resources and keeps them in
 * Resources. ProcessAsync first sorts each message into a completion marker, a deletion request or
 * a collected result. A collected result goes through ProcessContentFile, which looks up the
 * enabled log-file configuration and picks a status by precedence: missing configuration, then
 * collection error, then matches, then OK. The resource is then stored through AddOrUpdate. Any
 * exception during that step is turned into an Error resource, so the file stays visible.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.LogFileParser.Settings;

namespace Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring;

public class ContentFileMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<ContentFileMonitorDataProcessor> _logger;
    private readonly IOptionsMonitor<AgentSettingsModel> _agentSettings;
    public SourceType HandledType => SourceType.ContentFile;
    /// <summary>
    /// Set only by a message that carries InitialCollectionComplete; nothing here resets it to
    /// false.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }
    /// <summary>
    /// Entries are identified by Name, Application and CategoryId together, both when they are
    /// replaced and when they are removed.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    public ContentFileMonitorDataProcessor(
        ILogger<ContentFileMonitorDataProcessor> logger, 
        IOptionsMonitor<AgentSettingsModel> agentSettings,
        CategoryTypeService categoryTypes)
    {
        _logger = logger;
        _agentSettings = agentSettings;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var contentFileMonitoring = message.ContentFileType;

        // InitialCollectionComplete is checked first, so a message with both flags set counts as a
        // completion marker and deletes nothing. A message with a null ContentFileType matches no
        // branch and does nothing.
        if (contentFileMonitoring is { InitialCollectionComplete: true })
        {
            _logger.LogDebug("Initial collection complete for Log File Parser, Content File Type ");
            InitialProsessingComplete = true;
        }
        else if (contentFileMonitoring is { Delete: true })
        {
            HandleResourceDeletion(message.ContentFileType);
        }
        else if (contentFileMonitoring is not null)
        {
            if (message.ContentFileType == null)
            {
                _logger.LogWarning("Received MonitorUnionType with null ContentFileType");
                return Task.CompletedTask;
            }

            ContentFileMonitorUnionType? contentFile = message.ContentFileType;

            // Without collected data there is no resource name, so no resource is created or
            // changed.
            if (contentFile?.CollectedData == null)
            {                
                return Task.CompletedTask;
            }

            try
            {
                var resource = ProcessContentFile(message);
                AddOrUpdate(resource);
                _logger.LogDebug("Resource '{ResourceName}' processed: Status={Status}, LogText={LogText}", resource.Name, resource.StatusCode, resource.LogText);
            }
            catch (Exception ex)
            {
                // The fallback resource uses the same name, application and category as a normal
                // result. It therefore replaces any earlier entry for this file, and the exception
                // message becomes its log text.
                _logger.LogError(ex, "Failed to process Content file data for {FileName}", contentFile.CollectedData.ResourceName);

                // Create error resource
                var errorResource = new Resource
                {
                    Name = contentFile.CollectedData.ResourceName,
                    Description = string.Empty,
                    CategoryId = CategoryTypeService.ContentFile.CategoryId,
                    Application = contentFile.Application.Name,
                    ApplicationDescription = contentFile.Application.Description ?? string.Empty,
                    StatusCode = ResourceStatusCodeDto.Error,
                    LogText = ex.Message,
                    ErrorCode = 0
                };
                AddOrUpdate(errorResource);
            }
        }
        return Task.CompletedTask;
    }

    private Resource ProcessContentFile(MonitorUnionType message)
    {
        var contentFile = message.ContentFileType;
        var collectedData = contentFile.CollectedData;
        // A disabled entry is treated the same as a missing one, because the lookup only returns
        // enabled configurations.
        var config = FindLogFileConfiguration(contentFile.Application.ApplicationId, collectedData.ResourceName);

        // If configuration is missing, return Error status
        if (config == null)
        {
            return CreateResource(
                collectedData.ResourceName,
                string.Empty,
                CategoryTypeService.ContentFile.CategoryId,
                ResourceStatusCodeDto.Error,
                $"Configuration not found for ContentFile '{collectedData.ResourceName}'",
                message,
                errorCode: 2);
        }

        // Check if there was a collection error
        if (!string.IsNullOrEmpty(collectedData.ErrorMessage))
        {
            var errorTypeDisplay = collectedData.ExceptionType?.ToString() ?? "Unknown";
            return CreateResource(
                collectedData.ResourceName,
                config.Description,
                CategoryTypeService.ContentFile.CategoryId,
                ResourceStatusCodeDto.Critical,
                $"Collection error ({errorTypeDisplay}): {collectedData.ErrorMessage}",
                message,
                errorCode: 3);
        }

        // Calculate status based on content matches
        int matchCount = collectedData.ContentMatches.Count;
        var status = ResourceStatusCodeDto.OK;
        string logText = "";

        // Only the first match is described; for example, three matches still give one Critical
        // message about the earliest one in the list.
        if (matchCount > 0)
        {
            var firstMatch = collectedData.ContentMatches.First();
            status = ResourceStatusCodeDto.Critical;
            logText = BuildMatchLogText(firstMatch, config);
        }

        return CreateResource(collectedData.ResourceName, config.Description, CategoryTypeService.ContentFile.CategoryId, status, logText, message, errorCode: status == ResourceStatusCodeDto.OK ? 0 : 1);
    }

    private static string BuildMatchLogText(ContentMatch match, Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser.LogFile config)
    {
        string error = match.ErrorCode != null ? $"'{match.ErrorCode}' " : "";

        string fileName = $"{System.IO.Path.GetFileName(match.FilePath)}";

        var text = $"Error {error}found in line #{match.LineNumber} in the Log file '{fileName}'";

        // For DateRegexDidNotMatch, a blank ClearDateTime only adds a full stop; otherwise the
        // longer advisory text is appended.
        return match.DateIssue switch
            {
                ContentMatchDateIssue.DateRegexDidNotMatch => string.IsNullOrWhiteSpace(config.ClearDateTime) ? $"{text}." : $"{text}. Match date The files in the Monitoring configuration should include a date and time; the RegEx in use does not yield any matches. Please get in touch with the system administrator to resolve this issue",
                ContentMatchDateIssue.DateNotEvaluated => $"{text}. DateTime could not be evaluated",
                _ => text,
            };
    }


    private Resource CreateResource(
        string resourceName,
        string resourceDescription,
        int categoryId,
        ResourceStatusCodeDto statusCode,
        string logText,
        MonitorUnionType message,
        int errorCode)
    {
        // ErrorCode depends on statusCode alone: it is 1 for any status other than OK and 0 for
        // OK.
        return new Resource
        {
            Name = resourceName,
            Description = resourceDescription ?? string.Empty,
            CategoryId = categoryId,
            Application = message.ContentFileType.Application.Name,
            ApplicationDescription = message.ContentFileType.Application.Description ?? string.Empty,
            StatusCode = statusCode,
            LogText = logText,
            ErrorCode = statusCode != ResourceStatusCodeDto.OK ? 1 : 0
        };
    }

    private Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser.LogFile? FindLogFileConfiguration(int applicationId, string name)
    {
        // If either the Monitoring section or its LogFiles list is null, the result is null and
        // the caller reports "Configuration not found".
        var logFileSettings = _agentSettings.CurrentValue.Monitoring?.LogFiles;

        return logFileSettings?.FirstOrDefault(lf => lf.ApplicationId == applicationId && lf.Name == name && lf.Enabled);
    }

    private void AddOrUpdate(Resource resource)
    {
        ArgumentNullException.ThrowIfNull(resource);

        // A new resource is added when no entry matches; an entry with the same name, application
        // and category is replaced.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application && r.CategoryId == resource.CategoryId);
    }

    private void HandleResourceDeletion(ContentFileMonitorUnionType contentFileMonitoring)
    {
        // This uses the same three-part identity as AddOrUpdate, with the category fixed to
        // ContentFile.
        var removed = Resources.RemoveAll(r => r.Name == contentFileMonitoring.CollectedData.ResourceName && r.Application == contentFileMonitoring.Application.Name && r.CategoryId == CategoryTypeService.ContentFile.CategoryId);

        // Nothing matched, so a deletion for a file that was never reported only logs a warning.
        if (removed == 0)
        {
            _logger.LogWarning("ContentFile: Deletion requested, but resource was not found in the list");
            return;
        }

        _logger.LogDebug("ContentFile: Removed '{ContentFileName}' (resource no longer exists)", contentFileMonitoring.CollectedData.ResourceName);
    }
}
