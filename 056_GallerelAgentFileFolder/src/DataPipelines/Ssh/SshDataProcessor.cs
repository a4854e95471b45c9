/*
 * Turns SSH monitoring messages into Gallerel resources and keeps the public Resources collection
 * current. ProcessAsync sorts each message into one of four cases: the initial-collection marker,
 * a deletion, or a create/update. A create/update runs CreateResource, then EvaluateStatus, then
 * AddOrUpdate. Two dictionaries track the resources. One indexes stored resources by name,
 * category and application. The other records the key each configuration last used, so a renamed
 * configuration replaces its old row instead of leaving it behind.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;
using Gallerel.Agent.FileFolder.Extensions;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Models;
using Gallerel.Agent.FileFolder.Services;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using System.Text;
using Gallerel.Agent.FileFolder.Abstractions;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ssh;

/// <summary>
/// Processes SSH monitoring data and converts it to Gallerel resources
/// </summary>
public sealed class SshDataProcessor(
       ILogger<SshDataProcessor> logger,
       CategoryTypeService categoryTypeService,
       ILocationsService locationsService,
       IResourceFactory resourceFactory,
       IOptionsMonitor<Settings.AgentSettingsModel> settingsMonitor,
       IResourceDeletionService resourceDeletionService) : IMonitorProcessor<MonitorUnionType, SourceType>
{
   private readonly ILogger<SshDataProcessor> _logger = logger ?? throw new ArgumentNullException(nameof(logger));
   private readonly CategoryTypeService _categoryTypeService = categoryTypeService ?? throw new ArgumentNullException(nameof(categoryTypeService));
   private readonly ILocationsService _locationsService = locationsService ?? throw new ArgumentNullException(nameof(locationsService));
   private readonly IResourceFactory _resourceFactory = resourceFactory ?? throw new ArgumentNullException(nameof(resourceFactory));
   private readonly IOptionsMonitor<Settings.AgentSettingsModel> _settingsMonitor = settingsMonitor ?? throw new ArgumentNullException(nameof(settingsMonitor));
   private readonly IResourceDeletionService _resourceDeletionService = resourceDeletionService ?? throw new ArgumentNullException(nameof(resourceDeletionService));
   /// <summary>
   /// Holds the key each configuration was last stored under. AddOrUpdate uses it to spot renames,
   /// and a successful deletion removes the entry.
   /// </summary>
   private readonly ConcurrentDictionary<Guid, ResourceKey> _configurationIdToResourceKey = new();
   /// <summary>
   /// Indexes the resource object currently held in Resources for each key, so replacements and
   /// deletions can find the exact instance to remove.
   /// </summary>
   private readonly ConcurrentDictionary<ResourceKey, Resource> _resourceByKey = new();
   public ResourceCollection Resources { get; } = new();

   /// <summary>
   /// Gets a value indicating whether the initial data processing is complete.
   /// </summary>
   public bool InitialProsessingComplete { get; private set; }

   /// <summary>
   /// Gets the source type that this processor handles.
   /// </summary>
   public SourceType HandledType => SourceType.SshMonitoring;

   /// <summary>
   /// Processes a single SSH monitoring message
   /// </summary>
   public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
   {
      // Messages without an SSH payload are logged and dropped rather than treated as errors.
      if (message.SshType == null)
      {
         _logger.LogWarning("Received SSH message with null SshType");
         return Task.CompletedTask;
      }

      SshUnionType data = message.SshType;
      _logger.LogDebug("Processing SSH message for ConfigurationId={ConfigurationId}, Name={Name}",
                       data.ConfigurationId, data.Name);

      // Any exception is logged and swallowed, so one bad location never stops later messages. The
      // method always finishes synchronously.
      try
      {
         // Check for initial collection complete marker
         if (data.InitialCollectionComplete)
         {
            // The marker only sets the flag; it carries no resource data and never reaches
            // CreateResource.
            _logger.LogDebug("Initial collection complete for SSH");
            InitialProsessingComplete = true;
            return Task.CompletedTask;
         }

         // Handle deletion
         if (data.Delete)
         {
            HandleResourceDeletion(data);
            return Task.CompletedTask;
         }

         // Create or update resource
         Resource resource = CreateResource(data);
         // The configuration id travels separately from the resource, so AddOrUpdate can detect a
         // renamed configuration.
         AddOrUpdate(resource, data.ConfigurationId, data.ApplicationId);

         _logger.LogInformation("Processed SSH resource '{ResourceName}' with status {StatusCode}",
                                resource.Name, resource.StatusCode);
      }
      catch (Exception ex)
      {
         _logger.LogError(ex, "Error processing SSH location '{Name}' - skipping this resource", data.Name);
      }

      return Task.CompletedTask;
   }

   private void HandleResourceDeletion(SshUnionType sshData)
   {
      // Without a name no key can be built, so the request is only logged.
      if (string.IsNullOrEmpty(sshData.Name))
      {
         _logger.LogWarning(
            "Deletion requested for SSH location but no name was provided (ConfigurationId={ConfigurationId}, CategoryId={CategoryId}, ApplicationId={ApplicationId})",
            sshData.ConfigurationId,
            sshData.CategoryId,
            sshData.ApplicationId);
         return;
      }

      // The category falls back to the SSH/SFTP category type, matching how CreateResource picked
      // the category for the stored key.
      int categoryId = ResourceCategoryHelper.GetEffectiveCategoryId(
         sshData.CategoryId,
         _categoryTypeService.SshSftp.CategoryId);
      ResourceKey resourceKey = new(sshData.Name, categoryId, sshData.ApplicationId);

      // The deletion service removes the resource from both the index and the public collection.
      if (!_resourceDeletionService.TryDeleteResource(_resourceByKey, Resources, resourceKey, out _))
      {
         _logger.LogWarning("Deletion requested for SSH location '{Name}', but resource was not found", sshData.Name);
         return;
      }

      // The mapping is dropped only after a successful removal; a miss leaves it in place.
      _configurationIdToResourceKey.TryRemove(sshData.ConfigurationId, out _);
      _logger.LogInformation("Removed SSH resource '{ResourceName}'", sshData.Name);
   }

   /// <summary>
   /// Creates a Resource from SSH data
   /// </summary>
   private Resource CreateResource(SshUnionType data)
   {
      // Determine category ID
      int categoryId = data.CategoryId > 0
          ? data.CategoryId
          : _categoryTypeService.SshSftp.CategoryId;

      // Get application name for display
      (string appName, string appDescription) = GetApplication(data.ApplicationId);

      // Create base resource
      Resource resource = new()
      {
         Name = data.Name!,
         Description = GenerateDescription(data),
         CategoryId = categoryId,
         ApplicationId = data.ApplicationId,
         Application = appName,
         ApplicationDescription = appDescription,
         StatusCode = ResourceStatusCodeDto.OK,
         LogText = string.Empty,
         ErrorCode = 0
      };

      // Handle connection errors
      if (data.CollectionFailed)
      {
         // A failed collection returns at once with Error and error code 1. The scheduled and file
         // checks are skipped. The text differs only in whether connecting or listing failed.
         resource.LogText = data.IsConnectionError
             ? $"Unable to connect to the SFTP (SSH) service, review the diagnostics log files for more details. Error: {data.ErrorText}"
             : $"There was an issue listing files for SFTP (SSH). Please check the diagnostics log files for more information. Error: {data.ErrorText}";
         resource.StatusCode = ResourceStatusCodeDto.Error;
         resource.ErrorCode = 1;
         return resource;
      }

      // Handle scheduled but not active
      if (data.IsScheduledButNotActive)
      {
         // 1. Create a default configuration
         SshLocationConfiguration configuration = SshLocationConfiguration.CreateDefault();

         // 2. Populate minimum required properties
         configuration.Name = data.Name ?? string.Empty;
         // The factory builds its own resource from this configuration, so the description and
         // status set above are discarded. The time spans are passed as their ToString form.
         configuration.Description = data.Description ?? string.Empty;
         configuration.Folder = data.FolderPath ?? string.Empty;
         configuration.WarningTimeSpan = data.WarningTimeSpan.ToString();
         configuration.ErrorTimeSpan = data.ErrorTimeSpan.ToString();
         configuration.ApplicationId = data.ApplicationId;

         // 3. call CreateScheduledNotActiveResource
         return this._resourceFactory.CreateScheduledNotActiveResource(configuration, categoryId, appName, appDescription);
      }

      // Evaluate file status
      EvaluateStatus(resource, data);

      return resource;
   }

   /// <summary>
   /// Evaluates the resource status based on file ages and counts
   /// </summary>
   private void EvaluateStatus(Resource resource, SshUnionType data)
   {
      // The count check uses every collected file, whatever its age.
      int totalFilesFound = data.Files.Count;
      DateTime collectionTime = data.CollectionTime;

      // Initialize status as OK
      resource.StatusCode = ResourceStatusCodeDto.OK;
      resource.ErrorCode = 0;

      // Each file lands in at most one bucket: files judged old against the error cutoff are not
      // tested against the warning cutoff.
      int filesOlderThanErrorTimespan = 0;
      int filesOlderThanWarningTimespan = 0;

      foreach (SshFileItem file in data.Files)
      {
         // The cutoffs are measured back from the collection time, not the current time. Example:
         // collection at 12:00 with a 2-hour error span and a 1-hour warning span gives cutoffs of
         // 10:00 and 11:00.
         if (_resourceFactory.IsFileOld(file.LastWriteTimeUtc, collectionTime - data.ErrorTimeSpan))
         {
            ++filesOlderThanErrorTimespan;
         }
         else if (_resourceFactory.IsFileOld(file.LastWriteTimeUtc, collectionTime - data.WarningTimeSpan))
         {
            ++filesOlderThanWarningTimespan;
         }
      }

      // Stays as the success text, or empty, when no threshold is crossed.
      string logText = data.SuccessMessage ?? string.Empty;

      // Timespan evaluation (files in timespan has higher priority than count)

      // Look at error timespan evaluation first... 
      if (filesOlderThanErrorTimespan > 0)
      {
         // The time checks run first, and a single old file is enough to set the status.
         resource.StatusCode = ResourceStatusCodeDto.Error;
         logText = GetLogTextWithPrefix(data.ErrorMessage, $"Files in the specified folder have surpassed the error threshold time limit of {data.ErrorTimeSpan.ToReadableString()}");
      }
      // ... then look at warning timespan evaluation
      else if (filesOlderThanWarningTimespan > 0)
      {
         resource.StatusCode = ResourceStatusCodeDto.Warning;
         logText = GetLogTextWithPrefix(data.WarningMessage, $"Files in the specified folder have surpassed the warning threshold time limit of {data.WarningTimeSpan.ToReadableString()}");
      }

      // Count evaluation (errors first, then warnings)
      if (data.CountEvaluationEnabled)
      {
         // Counts must strictly exceed the limit: with ErrorCount 10, 10 files pass and 11 fail. A
         // count error can raise a time-based Warning to Error and replaces its text.
         if (resource.StatusCode != ResourceStatusCodeDto.Error &&
             totalFilesFound > data.ErrorCount)
         {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            logText = GetLogTextWithPrefix(data.ErrorMessage, $"There are more files in the specified folder than the error threshold count of {data.ErrorCount}");
         }
         else if (resource.StatusCode == ResourceStatusCodeDto.OK &&
                  totalFilesFound > data.WarningCount)
         {
            // A count warning applies only while the status is still OK, so it never overrides a
            // time-based warning or its text.
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            logText = GetLogTextWithPrefix(data.WarningMessage, $"There are more files in the specified folder than the warning threshold count of {data.WarningCount}");
         }
      }

      // Add file list if enabled
      if (data.ReturnAllFileNames)
      {
         // The file list is appended after whatever status text was chosen, with a separator only
         // when that text is non-empty.
         StringBuilder fileListText = new();

         if (!string.IsNullOrEmpty(logText))
         {
            fileListText.AppendLine(logText);
            fileListText.AppendLine("--------------");
         }

         // Each line shows name, size in bytes and last write time; the time uses the default
         // DateTime format.
         fileListText.AppendLine($"Collected {data.Files.Count} files:");
         foreach (SshFileItem file in data.Files)
         {
            fileListText.AppendLine($"- {file.Name} ({file.Size} bytes, {file.LastWriteTimeUtc})");
         }

         logText = fileListText.ToString();
      }

      // Status and text have now been settled; the error code stays 0 on this path even when the
      // status is Error.
      resource.LogText = logText;
   }

   /// <summary>
   /// Embed log text with a user defined prefix text to enhance the admin's understanding of the resource status
   /// </summary>
   private static string GetLogTextWithPrefix(string? prefix, string defaultLogText)
   {
      // A blank or whitespace prefix adds nothing; otherwise the prefix goes on its own line,
      // separated by CRLF, above the generated text.
      if (string.IsNullOrWhiteSpace(prefix))
      {
         return defaultLogText;
      }

      return prefix + "\r\n" + defaultLogText;
   }

   /// <summary>
   /// Generates a description for the resource
   /// </summary>
   private static string GenerateDescription(SshUnionType data)
   {
      // Builds the text shown as the resource description, with the user's description first if
      // there is one.
      StringBuilder description = new();

      if (!string.IsNullOrWhiteSpace(data.Description))
      {
         description.AppendLine(data.Description);
         description.AppendLine("--------------");
      }

      // The folder and both spans are always listed; a null folder shows as an empty value.
      description.AppendLine($"Folder: {data.FolderPath}");
      description.AppendLine($"Warning time span: {data.WarningTimeSpan.ToReadableString()}");
      description.AppendLine($"Error time span: {data.ErrorTimeSpan.ToReadableString()}");

      return description.ToString();
   }

   /// <summary>
   /// Gets application name and description from application ID
   /// </summary>
   private (string name, string description) GetApplication(int applicationId)
   {
      // Non-positive ids mean no application, so both parts are empty.
      if (applicationId <= 0)
      {
         return (string.Empty, string.Empty);
      }

      // Look up application in current settings
      ApplicationConfig? app = _settingsMonitor.CurrentValue.Monitoring.Applications
          .FirstOrDefault(a => a.ApplicationId == applicationId);

      if (app == null)
      {
         // Unknown ids still get a readable name such as "Application 7". Settings are read per
         // call through the options monitor, so later edits are picked up.
         return ($"Application {applicationId}", string.Empty);
      }

      return (app.Name, app.Description ?? string.Empty);
   }

   /// <summary>
   /// Adds or updates a resource, maintaining ConfigurationId mapping
   /// </summary>
   private void AddOrUpdate(Resource resource, Guid configurationId, int applicationId)
   {
      // The key uses the resource's final name and category, which may differ from what the
      // message carried.
      ResourceKey resourceKey = new(resource.Name, resource.CategoryId, applicationId);

      // If the resource name changed for an existing configuration, remove the previous row first.
      if (_configurationIdToResourceKey.TryGetValue(configurationId, out ResourceKey existingResourceKey)
          && existingResourceKey != resourceKey
          && _resourceByKey.TryRemove(existingResourceKey, out Resource? staleResource))
      {
         // A stale row is removed only when its configuration previously mapped to a different key
         // and that key is still indexed. Example: configuration X renamed from "A" to "B" drops
         // row "A" before row "B" is stored.
         _ = Resources.Remove(staleResource);
         _logger.LogInformation("Removed stale SSH resource after configuration rename (ConfigurationId: {ConfigurationId})", configurationId);
      }

      // The mapping is updated before the store, so the next rename compares against this key.
      _configurationIdToResourceKey[configurationId] = resourceKey;

      // An existing key means a fresh message for the same resource. The new object takes the old
      // one's place in Resources instead of adding a duplicate.
      if ((_resourceByKey.TryGetValue(resourceKey, out Resource? existingResource)))
      {
         // Replace if key exists
         Resources.AddOrReplace(resource, r => r == existingResource);
         // The index must point to the new instance; otherwise the next replacement or deletion
         // would look for an object no longer in Resources.
         _resourceByKey[resourceKey] = resource;
         _logger.LogDebug("Updated SSH resource '{ResourceName}' (ConfigurationId: {ConfigurationId})",
             resource.Name, configurationId);
      }
      else
      {
         // Add new resource
         Resources.Add(resource);
         // Both the collection and the index gain the resource together, keeping them in step.
         _resourceByKey[resourceKey] = resource;
         _logger.LogInformation("Added SSH resource '{ResourceName}' (ConfigurationId: {ConfigurationId})",
             resource.Name, configurationId);
      }
   }
}
