/*
 * Builds monitoring results and detail views for the Azure storage accounts configured under a
 * subscription. CreateStorageResources walks each enabled account. It adds one account resource to
 * the Source and, when the account could be read, resources for its enabled file shares, enabled
 * blob containers and queues, each rated OK, Warning, Error or Unknown against age or depth
 * thresholds. GetBlobs, GetFiles and GetQueueMessages rebuild a paged, per-item view of one of
 * those resources. Blob and file rows go through EvaluationDetails and
 * GetStorageEvaluationTimeBasedOnType, so they follow the same age rules as the monitoring path.
 * The download methods gzip blob, file or message content into an in-memory Transfer, other
 * helpers resolve configuration and a StorageManager from an application name, and the only static
 * state is the logger and a retry policy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Azure.Storage.Files.Shares.Models;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.Settings.RemoteConfiguration;
using RemoteConfiguration = Gallerel.Agent.Azure.Models.Settings.RemoteConfiguration;
using Gallerel.Agent.Azure.Base.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.Storage;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Polly;

namespace Gallerel.Agent.Azure.Helpers;

/// <summary>
/// Apart from the two static fields below, every method works on the configuration and
/// StorageManager it is given, except GetStorageFromApplicationName and
/// CreateStorageManagerForStorage, which read the settings file themselves.
/// </summary>
internal static class AzureStorageHelper
{
    private static readonly log4net.ILog _log =
        log4net.LogManager.GetLogger("Gallerel Monitoring Agent -(Azure)- AzureStorageHelper");

    /// <summary>
    /// Retries a failing call up to three more times, waiting 1, 3 and then 6 seconds, but only for
    /// an ApiResponseException whose response is not 404. A not-found error and any other exception
    /// type propagate at once. Only the queue lookup in GetQueueMessages runs through this policy.
    /// </summary>
    private static readonly Policy _policy = Policy.Handle<ApiResponseException>(ex => !IsNotFoundException(ex))
        .WaitAndRetry(new List<TimeSpan>
    {
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(3),
        TimeSpan.FromSeconds(6)
    });

    /// <summary>
    /// Filter for the retry policy: a 404 means the item is absent, which waiting will not change.
    /// </summary>
    private static bool IsNotFoundException(ApiResponseException ex)
    {
        return ex.Response.StatusCode == System.Net.HttpStatusCode.NotFound;
    }

    /// <summary>
    /// Appends resources for every enabled storage account whose SubscriptionId matches the
    /// subscription. Returns the application id set last inside the loop, which is the
    /// account-level application; if no account matches, the incoming applicationId comes back
    /// unchanged.
    /// </summary>
    internal static int CreateStorageResources(Source source, int applicationId, SubscriptionSettings subscription,
        List<StorageAccountConfiguration> storages)
    {
        // Disabled accounts and accounts of other subscriptions are skipped entirely, without even
        // an Unknown resource.
        foreach (var storage in storages.Where(s => s.Enabled && Strings.Compare(s.SubscriptionId, subscription.SubscriptionId, true)).ToList())
        {
            // The account resource is filed under an application keyed by subscription display
            // name and resource group; its children are filed one level deeper further down.
            applicationId = SourceHelper.GetOrAddApplication(source, subscription.DisplayName, storage.ResourceGroupName);

            // CategoryId 1 marks the account resource; it starts as OK with empty log text and may
            // be downgraded below.
            var storageResource = new Resource
            {
                ApplicationId = applicationId,
                CategoryId = 1,
                Name = storage.AccountName,
                StatusCode = ResourceStatusCode.OK,
                LogText = string.Empty,
                Description = storage.Description
            };

            // Unknown is chosen when the account could not be read or any name needed to place it
            // is empty. In that case the configured Name replaces AccountName, and the account's
            // shares, containers and queues are not reported at all.
            if (storage.StorageException != null || string.IsNullOrEmpty(storage.ResourceGroupName) ||
                string.IsNullOrEmpty(storage.AccountName) || string.IsNullOrEmpty(subscription.DisplayName))
            {
                storageResource.Name = storage.Name;
                // We havn't been able to retrieve this resource, report to Operation view
                storageResource.StatusCode = ResourceStatusCode.Unknown;
                storageResource.LogText =
                    "There are one or more problems with this storage configuration. Sync your view and check the monitoring configuration";
            }
            else
            {
                // We want to go with OperationalError, not OutOfBand
                if (storage.BlobException != null)
                {
                    // We happy, we found the storage account / resource group / subscription name
                    storageResource.StatusCode = ResourceStatusCode.Error;
                    // Only the first non-null of the blob, file and queue exceptions is reported,
                    // checked in that order. For example, with both a blob and a queue exception,
                    // the log text quotes only the blob message.
                    storageResource.LogText =
                        "There are one or more problems with this storage configuration. Message: '" +
                        storage.BlobException.Message + "'";
                }
                else if (storage.FileException != null)
                {
                    // We happy, we found the storage account / resource group / subscription name
                    storageResource.StatusCode = ResourceStatusCode.Error;
                    // A file exception also makes every file share of this account Unknown below,
                    // because it is passed on to CreateStorageFileShareResourceWithEvaluation.
                    storageResource.LogText =
                        "There are one or more problems with this storage configuration. Message: '" +
                        storage.FileException.Message + "'";
                }
                else if (storage.QueueException != null)
                {
                    // We happy, we found the storage account / resource group / subscription name
                    storageResource.StatusCode = ResourceStatusCode.Error;
                    // A queue exception does not stop the queue evaluation below; queues are still
                    // rated from storage.Queue.Queues.
                    storageResource.LogText =
                        "There are one or more problems with this storage configuration. Message: '" +
                        storage.QueueException.Message + "'";
                }
            }

            // Added before the children, so the account row precedes its shares, containers and
            // queues in source.Resources.
            source.Resources.Add(storageResource);

            // Children go under a deeper application that also includes the account name; this id
            // is the one returned when the loop ends.
            applicationId = SourceHelper.GetOrAddApplication(source, subscription.DisplayName,
                storage.ResourceGroupName, storage.AccountName);

            // Only an Unknown account skips its children; an account in Error still reports them,
            // so each share, container or queue carries its own status.
            if (storageResource.StatusCode != ResourceStatusCode.Unknown)
            {
                // Each enabled share is rated together with the account's FileException; disabled
                // shares and containers produce no resource.
                foreach (var fileShare in storage.FileShares.Where(fileShare => fileShare.Enabled).ToList())
                    source.Resources.Add(CreateStorageFileShareResourceWithEvaluation(fileShare, applicationId,
                        storage.FileException));
                // Blob containers are not given BlobException; their failures come from each blob
                // entry's own Exception field.
                foreach (var blobContainer in storage.BlobContainers.Where(blobContainer => blobContainer.Enabled).ToList())
                    source.Resources.Add(CreateStorageBlobResourceWithEvaluation(blobContainer, applicationId));

                // A queue that throws during evaluation is left out of this list, so the check
                // below reports it as missing if it is a configured specific queue.
                var queueResources = CreateStorageQueuesResourcesWithEvalution(storage, applicationId);
                source.Resources.AddRange(queueResources);

                // Any specifically configured queue that produced no category-6 resource is
                // reported as missing. Only this account's queues are searched.
                foreach (var specificSetting in storage.Queue.SpecificQueues.ToList())
                {
                    // lets see if it exists
                    if (!queueResources.Any(r =>
                            r.CategoryId == 6 && Strings.Compare(r.Name, specificSetting.Name,
                                true)))
                        source.Resources.Add(new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = 6,
                            Name = specificSetting.Name,
                            StatusCode = ResourceStatusCode.Unknown,
                            LogText =
                                "This specifically monitored Storage Queue was not found in the list of Storage Queues to monitor"
                        });
                }
            }
        }

        // Holds the application of the last processed account, even when that account was Unknown.
        return applicationId;
    }

    /// <summary>
    /// Rates one container from blobs already held in blobContainer.Blobs, without calling storage.
    /// An empty Blobs list yields OK with empty log text. The first blob past the error age ends
    /// the scan, while a warning keeps scanning in case a later blob exceeds the error threshold.
    /// </summary>
    private static Resource CreateStorageBlobResourceWithEvaluation(
        BlobContainerSettings blobContainer,
        int applicationId)
    {
        // Read once, so every blob in this container is aged against the same instant.
        var utcNow = DateTimeOffset.UtcNow;

        // A threshold that fails to parse, including null or empty text, leaves TimeSpan.Zero.
        // Zero is not negative, so it counts as set and any item with a positive age passes it.
        // Only a negative value such as "-00:00:01" switches a threshold off.
        _ = TimeSpan.TryParse(blobContainer.ErrorTimeSpan, out var errorTimeSpan);
        _ = TimeSpan.TryParse(blobContainer.WarningTimeSpan, out var warningTimeSpan);

        var statusCode = ResourceStatusCode.OK;
        var logText = string.Empty;

        foreach (var blob in blobContainer.Blobs)
            if (blob.Exception != null && blob.StorageBlob == null)
            {
                // An entry with an exception and no blob means listing failed. The container
                // becomes Unknown and the scan stops, replacing any Warning set by earlier
                // entries.
                statusCode = ResourceStatusCode.Unknown;
                logText = "Failed to get blobs for '" + blobContainer.Name +
                          "' container. Please investigate the diagnostics files for more details";

                _log.Error("Failed to get blobs for '" + blobContainer.Name + "' container", blob.Exception);

                break;
            }
            else
            {
                try
                {
                    // Picks creation or modification time according to TimeEvaluationType, falling
                    // back to the other date when one is missing. The result is never null, which
                    // is why it is dereferenced with ! below.
                    var evaluationDateTime =
                        GetStorageEvaluationTimeBasedOnType(blobContainer.TimeEvaluationType, blob.StorageBlob.LastModifiedDate, blob.StorageBlob.CreateDate);

                    // An entry with both a blob and an exception also makes the container Unknown
                    // and stops the scan, but here the exception's own message is shown.
                    if (blob.Exception != null)
                    {
                        statusCode = ResourceStatusCode.Unknown;
                        logText = "Failed to evaluate Blob storage, " + blob.Exception.Message;

                        break;
                    }

                    if (blob.StorageBlob != null)
                    {
                        var age = utcNow.Subtract(evaluationDateTime!.Value);

                        // Comparisons are strict. With error 02:00:00 and warning 00:30:00, a
                        // 45-minute-old blob gives Warning and the scan continues, and a
                        // 3-hour-old blob gives Error and the scan stops. A blob aged exactly
                        // 2:00:00 is not an error.
                        if (!(errorTimeSpan < TimeSpan.Zero) && errorTimeSpan < age)
                        {
                            statusCode = ResourceStatusCode.Error;
                            logText =
                                "Found blob(s) that have been in the specified blob container for longer than the error threshold time span";

                            break;
                        }

                        // The statusCode check keeps a Warning from replacing an Error left by the
                        // catch block for an earlier blob.
                        if (!(warningTimeSpan < TimeSpan.Zero) && statusCode != ResourceStatusCode.Error &&
                            warningTimeSpan < age)
                        {
                            statusCode = ResourceStatusCode.Warning;
                            logText =
                                "Found blob(s) that have been in the specified blob container for longer than the warning threshold time span";
                        }
                    }
                }
                catch (Exception exp)
                {
                    // An exception here marks the container Error, and the loop then continues
                    // with the next blob.
                    statusCode = ResourceStatusCode.Error;
                    logText =
                        "Failed to evaluate Blob storage, please investigate the diagnostics files for more details";

                    _log.Error("Encountered Error while trying to get/evaluate StorageBlob. Blob: " + blob?.StorageBlob?.Name, exp);
                }
            }
        
        // CategoryId 5, with the container's DisplayName as Name; GetBlobs later finds the
        // container again by this DisplayName.
        return new Resource
        {
            CategoryId = 5, // Storage Account Blobs
            ApplicationId = applicationId,
            Description = blobContainer.Description,
            LogText = logText,
            Name = blobContainer.DisplayName,
            StatusCode = statusCode
        };
    }

    /// <summary>
    /// Builds the detail page for one blob container. It lists blobs live through storageManager,
    /// filters them, sorts them newest-modified first and keeps the 25 rows of the requested
    /// 1-based page.
    /// </summary>
    internal static BlobsDetailsViewModel GetBlobs(
        string resourceName,
        int page,
        SettingsModel settingsModel,
        SubscriptionSettings subscriptionSettings,
        StorageAccountConfiguration storageAccountConfiguration,
        StorageManager storageManager,
        string resourceGroupName)
    {
        // Fixed page size; since it is a constant 25, the itemsToGet > -1 test below always takes
        // the paging branch.
        var itemsToGet = 25;

        if (storageAccountConfiguration == null)
        {
            // A missing account configuration yields null, whereas a missing container throws
            // below.
            return null;
        }

        // Matched on DisplayName, the name under which the container was reported as a resource;
        // listing then uses the container's real Name and VirtualPath.
        var specificBlobContainer = storageAccountConfiguration.BlobContainers.FirstOrDefault(container =>
            Strings.Compare(container.DisplayName, resourceName, true));

        if (specificBlobContainer == null)
        {
            throw new Exception(
                $"Could not find any storage account Blob Container configuration matching from the Resource Name: {resourceName}");
        }

        var blobs = storageManager.ListBlobs(specificBlobContainer.Name, specificBlobContainer.VirtualPath);

        // Filtering by the container's settings happens before counting, so numberOfBlobs counts
        // matching blobs only.
        blobs = FilterHelper.FilterBlobsList(blobs, specificBlobContainer);

        // Rank the list based on LastModifiedDate.
        blobs = blobs.OrderByDescending(blob => blob.LastModifiedDate).ToList();

        // Get the total number of files
        var numberOfBlobs = blobs.Count();

        // Lets return maxItem and skip according to page nr.
        if (itemsToGet > -1)
        {
            // Paging happens after counting: page 3 skips 50 and takes blobs 51 to 75. A page past
            // the end gives an empty list while numberOfBlobs keeps the full count.
            blobs = blobs
                .Skip((page - 1) * itemsToGet)
                .Take(itemsToGet)
                .ToList();
        }

        // Path joins container name and VirtualPath and collapses a doubled slash. With
        // VirtualPath "/logs/", the text "data//logs/" becomes "data/logs/", and the trim below
        // gives "data/logs". With no VirtualPath, "data/" becomes "data".
        var blobDetailsViewModel = new BlobsDetailsViewModel
        {
            DisplayName = subscriptionSettings.DisplayName + "/" + storageAccountConfiguration.Name + "/" +
                specificBlobContainer.DisplayName,
            Path = (specificBlobContainer.Name + "/" + specificBlobContainer.VirtualPath).Replace("//", "/")
        };

        // TrimEnd removes every trailing slash, not just one.
        if (blobDetailsViewModel.DisplayName.EndsWith("/"))
            blobDetailsViewModel.DisplayName = blobDetailsViewModel.DisplayName.TrimEnd('/');

        if (blobDetailsViewModel.Path.EndsWith("/"))
            blobDetailsViewModel.Path = blobDetailsViewModel.Path.TrimEnd('/');

        blobDetailsViewModel.IncludeChildFoldersText = " (NOT including child folders)";
        if (specificBlobContainer.IncludeChildFolders)
            blobDetailsViewModel.IncludeChildFoldersText = " (including child folders)";

        // An unparseable threshold is Zero here too, so the rows and the shown threshold text use
        // the same values as the monitoring rating.
        TimeSpan.TryParse(specificBlobContainer.WarningTimeSpan, out var warningTimeSpan);
        TimeSpan.TryParse(specificBlobContainer.ErrorTimeSpan, out var errorTimeSpan);

        // Only the current page's blobs are rated, so the rows match what is displayed.
        blobDetailsViewModel.Blobs = EvaluateBlobsThresholds(blobs, settingsModel,
            specificBlobContainer.TimeEvaluationType, warningTimeSpan, errorTimeSpan);
        // Pagination is built from the filtered total, 25 per page.
        blobDetailsViewModel.Pagination = new PaginationViewModel(numberOfBlobs, page, itemsToGet);
        blobDetailsViewModel.Pagination.GeneratePages();
        blobDetailsViewModel.WarningTimeSpan =
            TimeSpans.ToReadableString(warningTimeSpan, 1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
        blobDetailsViewModel.ErrorTimeSpan =
            TimeSpans.ToReadableString(errorTimeSpan, 1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
        // Enum.GetName returns null for a value that has no named member.
        blobDetailsViewModel.TimeEvaluationType =
            Enum.GetName(typeof(TimeEvaluationType), specificBlobContainer.TimeEvaluationType);

        // Live lookup of the account, used for both portal links and the tags.
        var storageAccount =
            storageManager.GetStorageAccount(resourceGroupName, storageAccountConfiguration.AccountName);

        var linkToAzurePortal = "https://portal.azure.com/#resource" + storageAccount.Id;

        // The account id is URL-encoded so it fits inside the portal path as a single segment.
        var linkToAzureFolderPortal =
            "https://portal.azure.com/#view/Microsoft_Azure_Storage/ContainerMenuBlade/~/overview/storageAccountId/" +
            UrlEncode(storageAccount) + "/path/" + specificBlobContainer.Name + "/";

        blobDetailsViewModel.FolderLinkToAzurePortal = linkToAzureFolderPortal;
        blobDetailsViewModel.LinkToAzurePortal = linkToAzurePortal;
        blobDetailsViewModel.CategoryName = "Storage - Blob Container";

        blobDetailsViewModel.SubscriptionName = subscriptionSettings.DisplayName;
        blobDetailsViewModel.TenantId = subscriptionSettings.TenantId;
        blobDetailsViewModel.SubscriptionId = subscriptionSettings.SubscriptionId;
        blobDetailsViewModel.ResourceGroupName = resourceGroupName;

        blobDetailsViewModel.Filter = specificBlobContainer.Filter;
        blobDetailsViewModel.StorageConfigName = storageAccountConfiguration.Name;
        blobDetailsViewModel.StorageName = storageAccountConfiguration.AccountName;
        // Share holds the container name, in the same field that file shares use for the share
        // name.
        blobDetailsViewModel.Share = specificBlobContainer.Name;
        blobDetailsViewModel.Folder = specificBlobContainer.VirtualPath;
        blobDetailsViewModel.Description = specificBlobContainer.Description;
        blobDetailsViewModel.Tags = ServiceApi.GetTags2(storageAccount.Tags);

        return blobDetailsViewModel;
    }

    /// <summary>
    /// Downloads one blob, named by identifier, gzip-compressed into memory, so the whole
    /// compressed blob is held in the returned Transfer.
    /// </summary>
    internal static Gallerel.Libraries.Models.Generic.File.Transfer DownloadBlob(
        string identifier,
        StorageManager manager,
        BlobContainerSettings blobContainer)
    {
        var fileTransfer = new Gallerel.Libraries.Models.Generic.File.Transfer
        {
            ContentType = "application/octet-stream",
            Format = Gallerel.Libraries.Models.Generic.File.FileFormat.RAW
        };

        using (var ms = new MemoryStream())
        {
            // The GZipStream must be disposed before ms.ToArray so the gzip trailer is written;
            // MemoryStream.ToArray still works after the GZipStream has closed ms.
            using (var gzipStream = new GZipStream(ms, CompressionMode.Compress))
            {
                manager.DownloadBlob(gzipStream, blobContainer.Name, identifier);
            }

            var fileContents = ms.ToArray();
            // Size is the compressed length, not the blob's original size.
            fileTransfer.Size = fileContents.Length;
            fileTransfer.Content = fileContents;
            fileTransfer.Name = identifier;
        }

        return fileTransfer;
    }

    /// <summary>
    /// Turns a page of blobs into display rows using the same age rule as the container rating. A
    /// blob whose evaluation throws is logged and left out, so a page can hold fewer rows than
    /// blobs. Missing dates are shown as DateTime.MinValue.
    /// </summary>
    internal static List<BlobRowViewModel> EvaluateBlobsThresholds(
        List<StorageBlob> blobs,
        SettingsModel settingsModel,
        RemoteConfiguration.TimeEvaluationType timeEvaluationType,
        TimeSpan warningTimeSpan,
        TimeSpan errorTimeSpan)
    {
        var returnBlobs = new List<BlobRowViewModel>();

        foreach (var blob in blobs)
            try
            {
                // statusCode compares the age from the chosen date with both thresholds; the two
                // durations are measured separately from modification and creation times.
                EvaluationDetails(timeEvaluationType, warningTimeSpan, errorTimeSpan,
                    blob.LastModifiedDate, blob.CreateDate,
                    out var statusCode, out var durationModified, out var durationCreated);

                // An exception while building the row, including from the date and size
                // conversions, drops only this row.
                returnBlobs.Add(new BlobRowViewModel
                {
                    DisplayName = blob.Name,
                    StatusCode = statusCode,
                    FullPath = blob.Uri.AbsolutePath,
                    FullName = blob.FullName,
                    LastModifiedLocalDateTime =
                        DateTimes.ToFormattedDateTime((blob.LastModifiedDate ?? DateTime.MinValue).LocalDateTime,
                            settingsModel.CultureInfo),
                    LastModifiedDateTime =
                        DateTimes.ToFormattedDateTime(blob.LastModifiedDate ?? DateTime.MinValue,
                            settingsModel.CultureInfo, true),
                    CreatedLocalDateTime =
                        DateTimes.ToFormattedDateTime((blob.CreateDate ?? DateTime.MinValue).LocalDateTime,
                            settingsModel.CultureInfo),
                    CreatedDateTime =
                        DateTimes.ToFormattedDateTime(blob.CreateDate ?? DateTime.MinValue,
                            settingsModel.CultureInfo, true),
                    Size = SourceHelper.ConvertBytesToHigher(blob.Length),
                    DurationCreated = durationCreated,
                    DurationModified = durationModified
                });
            }
            catch (Exception exp)
            {
                _log.Error("Encountered error while trying to list/evaluet blob item. Name: " + blob.Name, exp);
            }

        return returnBlobs;
    }

    /// <summary>
    /// Rates one share from files already held in fileShare.Files. An account-level file exception
    /// or a null Files list makes it Unknown, and an empty list is OK. As with blobs, the first
    /// file past the error age stops the scan, while a warning keeps scanning.
    /// </summary>
    private static Resource CreateStorageFileShareResourceWithEvaluation(
        FileShareSettings fileShare,
        int applicationId,
        Exception fileException)
    {
        var utcNow = DateTimeOffset.UtcNow;

        _ = TimeSpan.TryParse(fileShare.ErrorTimeSpan, out var errorTimeSpan);
        _ = TimeSpan.TryParse(fileShare.WarningTimeSpan, out var warningTimeSpan);

        var statusCode = ResourceStatusCode.OK;
        var logText = string.Empty;

        // fileException belongs to the whole account, so every share of that account gets this
        // same Unknown text.
        if (fileException != null)
        {
            statusCode = ResourceStatusCode.Unknown;
            logText = "There is a problem with the file share '" + fileShare.Name + "' or directory '" +
                      fileShare.Folder +
                      "'. Make sure to validate the configuration and review the assigned access rights. The diagnostics file may contain additional information about the problem.";

            _log.Error("Failed to get files for '" + fileShare.Name + "' file share", fileException);
        }
        else
        {
            // Null means the share or folder was not read, while an empty list is a valid OK
            // result.
            if (fileShare.Files == null)
            {
                statusCode = ResourceStatusCode.Unknown;
                logText = "File share '" + fileShare.Name + "' and/or folder '" + fileShare.Folder +
                          "' does not exists or is not available. Check configuration and user rights assignment";
            }
            else
            {
                foreach (var file in fileShare.Files)
                    try
                    {
                        var evaluationDateTime =
                            GetStorageEvaluationTimeBasedOnType(fileShare.TimeEvaluationType, file.LastModifiedDate, file.CreateDate);

                        // Same rules as for blobs: comparisons are strict, a failed parse counts
                        // as Zero, and a negative threshold is off.
                        var age = utcNow.Subtract(evaluationDateTime!.Value);

                        if (!(errorTimeSpan < TimeSpan.Zero) && errorTimeSpan < age)
                        {
                            statusCode = ResourceStatusCode.Error;
                            logText =
                                "Found file(s) that have been in the specified folder for longer than the error threshold time span";

                            break;
                        }

                        if (!(warningTimeSpan < TimeSpan.Zero) && statusCode != ResourceStatusCode.Error &&
                            warningTimeSpan < age)
                        {
                            statusCode = ResourceStatusCode.Warning;
                            logText =
                                "Found file(s) that have been in the specified folder for longer than the warning threshold time span Warning";
                        }
                    }
                    catch (Exception exp)
                    {
                        // An evaluation error here only logs; the share keeps whatever status
                        // earlier files gave it.
                        _log.Error("Encountered Error while trying to get/evaluate StorageFileShares. File: " + file.Name,
                            exp);
                    }
            }
        }

        // CategoryId 4, with DisplayName as Name, which is the key GetFiles matches on.
        return new Resource
        {
            CategoryId = 4, // Storage Account FileShare
            ApplicationId = applicationId,
            Description = fileShare.Description,
            LogText = logText,
            Name = fileShare.DisplayName,
            StatusCode = statusCode
        };
    }

    /// <summary>
    /// Detail page for one file share, found by DisplayName; throws if no share matches. Files are
    /// listed live using the share's filters, sorted newest-modified first, counted, then cut to
    /// the 25 rows of the requested page.
    /// </summary>
    internal static FilesDetailsViewModel GetFiles(
        string resourceName, int page, SettingsModel settingsModel,
        SubscriptionSettings subscriptionSettings, StorageAccountConfiguration storage,
        StorageManager storageManager, string resourceGroupName)
    {
        var itemsToGet = 25;

        var specificFileShare = storage.FileShares.FirstOrDefault(share =>
            Strings.Compare(share.DisplayName, resourceName, true));

        if (specificFileShare == null)
        {
            throw new Exception(
                $"Could not find any storage account File Share configuration matching from the Resource Name: {resourceName}");
        }

        // Copies the share's filter settings into listing options; the hydration, page size, retry
        // and timeout values are fixed here and not taken from configuration.
        var options = new AzureAgentFileShareOptions
        {
            FilterEnabled = specificFileShare.FilterEnabled,
            Filter = specificFileShare.Filter,
            FilterSizeEnabled = specificFileShare.FilterSizeEnabled,
            FilterSizeMax = specificFileShare.FilterSizeMax,
            FilterSizeMin = specificFileShare.FilterSizeMin,
            IncludeChildFolders = specificFileShare.IncludeChildFolders,
            ExcludeFolderPattern = specificFileShare.ExcludeFolderPattern,
            HydrateAfterFilter = true,
            HydrationDegreeOfParallelism = 6,
            PageSizeHint = 5000,
            RetryMaxRetries = 3,
            TryTimeoutSeconds = 120,
            MaxDepth = null
        };

        // A negative MaxDepth leaves MaxDepth null in the options; zero and above are passed
        // through unchanged.
        if (specificFileShare.MaxDepth >= 0)
        {
            options.MaxDepth = specificFileShare.MaxDepth;
        }

        var fileList = storageManager.ListFiles(specificFileShare.Name, specificFileShare.Folder, options);

        // Rank the list based on LastModifiedDate.
        fileList = fileList.OrderByDescending(file => file.LastModifiedDate).ToList();

        // Get the total number of files
        var numberOfFilesInDirectory = fileList.Count;

        // Lets return maxItem and skip according to page nr.
        if (itemsToGet > -1)
        {
            // Same paging as for blobs: page 2 skips 25 and takes files 26 to 50, after the total
            // was counted.
            fileList = fileList.Skip(itemsToGet * (page - 1)).Take(itemsToGet).ToList();
        }

        if (fileList == null)
        {
            return null;
        }

        // Unlike the blob page, DisplayName is only the share's own display name, with no
        // subscription or account prefix.
        var filesDetailsViewModel = new FilesDetailsViewModel
        {
            DisplayName = specificFileShare.DisplayName,
            Path = (specificFileShare.Name + "/" + specificFileShare.Folder).Replace("//", "/")
        };

        if (filesDetailsViewModel.Path.EndsWith("/"))
            filesDetailsViewModel.Path = filesDetailsViewModel.Path.TrimEnd('/');

        filesDetailsViewModel.Pagination = new PaginationViewModel(numberOfFilesInDirectory, page, itemsToGet);
        filesDetailsViewModel.Pagination.GeneratePages();
        // A failed parse leaves Zero, the same value the share rating used.
        _ = TimeSpan.TryParse(specificFileShare.WarningTimeSpan, out var warningTimeSpan);
        _ = TimeSpan.TryParse(specificFileShare.ErrorTimeSpan, out var errorTimeSpan);
        filesDetailsViewModel.IncludeChildFoldersText = specificFileShare.IncludeChildFolders ? " (including child folders)" : " (NOT including child folders)";
        // Only the current page is rated.
        filesDetailsViewModel.Files = EvaluateFilessThresholds(fileList, settingsModel,
            specificFileShare.TimeEvaluationType, warningTimeSpan, errorTimeSpan);
        filesDetailsViewModel.ErrorTimeSpan =
            TimeSpans.ToReadableString(errorTimeSpan, 1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
        filesDetailsViewModel.WarningTimeSpan =
            TimeSpans.ToReadableString(warningTimeSpan, 1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
        filesDetailsViewModel.TimeEvaluationType =
            Enum.GetName(typeof(TimeEvaluationType), specificFileShare.TimeEvaluationType);

        // The account is looked up live for the portal link and tags; no folder-level link is
        // built for shares.
        var storageAccount = storageManager.GetStorageAccount(resourceGroupName, storage.AccountName);
        var linkToAzurePortal = "https://portal.azure.com/#resource" + storageAccount.Id;

        filesDetailsViewModel.LinkToAzurePortal = linkToAzurePortal;
        filesDetailsViewModel.CategoryName = "Storage - File Share";

        filesDetailsViewModel.SubscriptionName = subscriptionSettings.DisplayName;
        filesDetailsViewModel.TenantId = subscriptionSettings.TenantId;
        filesDetailsViewModel.SubscriptionId = subscriptionSettings.SubscriptionId;
        filesDetailsViewModel.ResourceGroupName = resourceGroupName;

        filesDetailsViewModel.Filter = specificFileShare.Filter;
        filesDetailsViewModel.StorageConfigName = storage.Name;
        filesDetailsViewModel.StorageName = storage.AccountName;
        filesDetailsViewModel.Share = specificFileShare.Name;
        filesDetailsViewModel.Folder = specificFileShare.Folder;
        filesDetailsViewModel.Description = specificFileShare.Description;
        filesDetailsViewModel.Tags = ServiceApi.GetTags2(storageAccount.Tags);

        return filesDetailsViewModel;
    }

    /// <summary>
    /// Same as EvaluateBlobsThresholds but for files. FullName takes the file's Path, and a file
    /// that throws is logged and left out.
    /// </summary>
    internal static List<FileRowViewModel> EvaluateFilessThresholds(
        List<StorageFile> files,
        SettingsModel settingsModel,
        RemoteConfiguration.TimeEvaluationType timeEvaluationType,
        TimeSpan warningTimeSpan,
        TimeSpan errorTimeSpan)
    {
        var returnFiles = new List<FileRowViewModel>();

        foreach (var file in files)
            try
            {
                EvaluationDetails(timeEvaluationType, warningTimeSpan, errorTimeSpan,
                    file.LastModifiedDate, file.CreateDate,
                    out var statusCode, out var durationModified, out var durationCreated);

                returnFiles.Add(new FileRowViewModel
                {
                    DisplayName = file.Name,
                    StatusCode = statusCode,
                    FullPath = file.Uri.AbsolutePath,
                    FullName = file.Path,
                    LastModifiedLocalDateTime = DateTimes.ToFormattedDateTime(
                        (file.LastModifiedDate ?? DateTime.MinValue).LocalDateTime, settingsModel.CultureInfo),
                    LastModifiedDateTime = DateTimes.ToFormattedDateTime(
                        file.LastModifiedDate ?? DateTime.MinValue, settingsModel.CultureInfo, true),
                    CreatedLocalDateTime = DateTimes.ToFormattedDateTime(
                        (file.CreateDate ?? DateTime.MinValue).LocalDateTime, settingsModel.CultureInfo),
                    CreatedDateTime = DateTimes.ToFormattedDateTime(
                        file.CreateDate ?? DateTime.MinValue, settingsModel.CultureInfo, true),
                    Size = SourceHelper.ConvertBytesToHigher(file.Length),
                    DurationCreated = durationCreated,
                    DurationModified = durationModified
                });
            }
            catch (Exception exp)
            {
                _log.Error("Encountered error while trying to list/evaluate file. Name: " + file.Name, exp);
            }

        return returnFiles;
    }

    /// <summary>
    /// Streams one share file through gzip into memory. The download info is fetched first so that
    /// its ContentType can be kept.
    /// </summary>
    internal static Gallerel.Libraries.Models.Generic.File.Transfer DownloadFile(
        string identifier,
        StorageManager manager,
        FileShareSettings fileShare)
    {
        var fileTransfer = new Gallerel.Libraries.Models.Generic.File.Transfer
        {
            Format = Gallerel.Libraries.Models.Generic.File.FileFormat.RAW
        };

        ShareFileDownloadInfo fileDownload = manager.GetDownloadFileInfo(fileShare.Name, identifier);

        // Get file contents
        using (var ms = new MemoryStream())
        {
            using (var gzipStream = new GZipStream(ms, CompressionMode.Compress))
            using (var fileContents = fileDownload.Content)
            {
                // Copies the remote content into the compressor; the using block ends both streams
                // before the buffer is read, which completes the gzip data.
                Streams.CopyTo(fileContents, gzipStream);
            }

            try
            {
                var fileContents = ms.ToArray();
                fileTransfer.Size = fileContents.Length;
                fileTransfer.Content = fileContents;
                fileTransfer.Name = identifier;
                // ContentType comes from the download info, so here it is not fixed to
                // octet-stream as in DownloadBlob.
                fileTransfer.ContentType = fileDownload.ContentType;
            }
            catch (Exception exp)
            {
                // Failures while filling the transfer are logged and then rethrown to the caller.
                _log.Error("An error occurred while processing the download streams to fileTransfer.", exp);

                throw;
            }
        }

        return fileTransfer;
    }

    /// <summary>
    /// Creates one resource per queue. A specific queue setting, matched by name ignoring case,
    /// replaces the account-level limits and description. An empty queue is always OK.
    /// </summary>
    private static List<Resource> CreateStorageQueuesResourcesWithEvalution(
        StorageAccountConfiguration storage,
        int applicationId)
    {
        // Read once, so every queue is aged against the same instant.
        var utcNow = DateTimeOffset.UtcNow;

        var queueResources = new List<Resource>();

        foreach (var queue in storage.Queue.Queues)
            try
            {
                var statusCode = ResourceStatusCode.OK;
                var logText = string.Empty;

                // Account-level limits apply by default; a matching specific queue setting
                // replaces both limits and the description for this queue only.
                var setting = storage.Queue as TimeLimit;
                string description = storage.Queue.Description;

                var specificSetting = storage.Queue.SpecificQueues
                    .Where(x => Strings.Compare(x.Name, queue.Name, true))
                    .FirstOrDefault();

                if (specificSetting != null)
                {
                    setting = specificSetting as TimeLimit;
                    description = specificSetting.Description;
                }

                // The age checks also sit inside this block, so FirstMessageInsertionTime is
                // ignored for an empty queue.
                if (queue.Length > 0)
                {
                    // Lets evaluate ErrorLimit for individual storage and StorageType configuration
                    if (setting.ErrorLimit > -1)
                    {
                        // Limits are exclusive, and -1 turns one off. With ErrorLimit 100 and
                        // WarningLimit 10, length 150 gives Error, length 50 gives Warning and
                        // length 10 stays OK.
                        if (queue.Length > setting.ErrorLimit)
                        {
                            statusCode = ResourceStatusCode.Error;
                            logText =
                                $"Too many messages detected. The Queue depth is above the error threshold of '{setting.ErrorLimit}' messages";
                        }
                    }

                    // Lets evaluate WarningLimit for individual storage and StorageType configuration
                    if (setting.WarningLimit > -1 && statusCode != ResourceStatusCode.Error)
                    {
                        if (queue.Length > setting.WarningLimit)
                        {
                            statusCode = ResourceStatusCode.Warning;
                            logText =
                                $"Too many messages detected. The Queue depth is above the warning threshold of '{setting.WarningLimit}' messages";
                        }
                    }


                    // Age checks run after the depth checks and can override them. An age error
                    // replaces a depth warning and its text, and an age warning can replace the
                    // text of a depth warning.
                    if (queue.FirstMessageInsertionTime != null)
                    {
                        // Lets evaluate ErrorTimeSpan for individual storage and StorageType configuration
                        if (!(setting.ErrorTimeSpan < TimeSpan.Zero))
                        {
                            // The null test above means the stored insertion time is always used;
                            // the utcNow default would only give zero age.
                            if (setting.ErrorTimeSpan < utcNow.Subtract(
                                    queue.FirstMessageInsertionTime.GetValueOrDefault(utcNow)))
                            {
                                statusCode = ResourceStatusCode.Error;
                                logText =
                                    $"First message on the Queue is older than the error threshold of '{setting.ErrorTimeSpan}'";
                            }
                        }

                        // Lets evaluate WarningTimeSpan for individual storage and StorageType configuration
                        if (!(setting.WarningTimeSpan < TimeSpan.Zero) && statusCode < ResourceStatusCode.Error)
                        {
                            if (setting.WarningTimeSpan < utcNow.Subtract(
                                    queue.FirstMessageInsertionTime.GetValueOrDefault(utcNow)))
                            {
                                statusCode = ResourceStatusCode.Warning;
                                logText =
                                    $"First message on the Queue is older than the warning threshold of '{setting.WarningTimeSpan}'";
                            }
                        }
                    }
                }

                // A specific setting with a null description does not fall back to the account
                // description; the description is shown as empty.
                description = description ?? "";
                // CategoryId 6 is what CreateStorageResources matches on when it looks for
                // configured specific queues.
                queueResources.Add(new Resource()
                {
                    CategoryId = 6, // Storage Account Queue
                    ApplicationId = applicationId,
                    Description = description,
                    LogText = logText,
                    Name = queue.Name,
                    StatusCode = statusCode
                });
            }
            catch (Exception exp)
            {
                // The failing queue is logged and omitted; if it is a specific queue, the caller
                // then adds it as Unknown and not found.
                _log.Error("Encountered errro while trying to create/evaluate storage account queue. Name:" + queue.Name, exp);
            }

        return queueResources;
    }

    /// <summary>
    /// Returns the first account configuration whose AccountName matches, and throws rather than
    /// returning null.
    /// </summary>
    internal static StorageAccountConfiguration GetStorageFromSubscription(
        SubscriptionSettings subscription,
        string storageAccountName)
    {
        var storages =
            subscription.Storages.Where(x => Strings.Compare(x.AccountName, storageAccountName, true));

        var storage = storages.FirstOrDefault();

        if (storage == null)
        {
            throw new Exception("Could not find any storage configuration from Subscription " +
                                subscription.DisplayName + " matching subscription configuration: " +
                                $"{subscription.DisplayName}, Storage Account Name={storageAccountName}");
        }

        return storage;
    }

    /// <summary>
    /// Reads the settings file on each call and hands it back through settingsModel, so callers can
    /// reuse it without reading it again.
    /// </summary>
    internal static StorageAccountConfiguration GetStorageFromApplicationName(string applicationName,
        out SettingsModel settingsModel)
    {
        settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

        var subscription = ActionHelper.GetSubscription(settingsModel, applicationName, out var storageAccountName);

        return GetStorageFromSubscription(subscription, storageAccountName);
    }

    /// <summary>
    /// Only the first '/'-separated part of applicationName is used, as the subscription display
    /// name; for example "Prod/rg/acct" looks up "Prod". The settings file is read again here, and
    /// the manager combines that subscription's API connection and id with the given storage's
    /// connection string.
    /// </summary>
    internal static StorageManager CreateStorageManagerForStorage(string applicationName,
        StorageAccountConfiguration storage)
    {
        var configuration = applicationName.Split('/');
        var subscriptionName = configuration[0];

        var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

        var subscription = settingsModel.Subscriptions.Where(x =>
            Strings.Compare(x.DisplayName, subscriptionName, true)).FirstOrDefault();

        if (subscription == null)
        {
            throw new Exception(
                $"There is a problem to match a monitoring configuration using the Application Name: '{applicationName}'");
        }

        return new StorageManager(subscription.AzureAPIConnection, subscription.SubscriptionId,
            storage.ConnectionString);
    }

    /// <summary>
    /// Builds the detail page for one queue. Messages are peeked through manager, counted and
    /// paged, while the queue properties, account data and portal links come from a second
    /// StorageManager built from the settings file. The page status reflects depth limits only, and
    /// each message row is rated by age.
    /// </summary>
    internal static QueueDetailsViewModel GetQueueMessages(
        string resourceName,
        string applicationName,
        SettingsModel settingsModel,
        StorageAccountConfiguration storage,
        StorageManager manager,
        int page,
        int numberOfItems = 25)
    {
        var subscription = ActionHelper.GetSubscription(settingsModel, applicationName, out var storageAccountName);

        // This match calls Strings.Compare without the third argument the other lookups pass. A
        // queue with no specific setting falls back to the account's Queue limits.
        var specificQueue = storage.Queue.SpecificQueues
            .Where(x => Strings.Compare(x.Name, resourceName))
            .FirstOrDefault();
        
        var limits = specificQueue as TimeLimit;

        if (limits == null)
        {
            limits = storage.Queue;
        }

        var numberOfMessages = 0;

        var messages = manager.PeekQueueMessages(resourceName);

        numberOfMessages = messages.Count();

        // A numberOfItems of 0 or less turns paging off and keeps every peeked message. With 25
        // per page, page 2 skips 25 and takes messages 26 to 50.
        if (numberOfItems > 0)
        {
            messages = messages.Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();
        }

        // Caps the count used for pagination and the summary at 32. For example, 50 peeked
        // messages give "Found 32 of totally 50 messages(s)" and pagination over 32, while 10 give
        // "Found 10 messages(s)".
        var amountOfMessages = Math.Min(32, numberOfMessages);

        // Splits applicationName into resource group, account and subscription name for the
        // account lookup and the view fields.
        ServiceApi.SplitApplicationName(applicationName, out var resourceGroup, out var storageAccount,
            out var subscriptionName);

        // sm is built from the settings file, not taken from the manager argument, so a new
        // manager is created on every call.
        var sm = CreateStorageManagerForStorage(applicationName, storage);

        var sa = sm.GetStorageAccount(resourceGroup, storageAccount);

        var linkToAzurePortal = "https://portal.azure.com/#resource" + sa.Id + "/queueList";

        // Supplies the URI, encoding flag, length and first-message times for the header fields
        // below.
        var queue = _policy.Execute(() => sm.GetQueue(resourceName, false));

        var encId = UrlEncode(sa);

        var linkToAzurePortalMessages =
            "https://portal.azure.com/#view/Microsoft_Azure_Storage/QueueMenuBlade/~/overview/storageAccountId/" +
            encId + "/queueName/" + resourceName;

        var queueViewModel = new QueueDetailsViewModel
        {
            ApplicationName = applicationName,
            QueueName = resourceName,
            Pagination = new PaginationViewModel(amountOfMessages, page, numberOfItems)
        };

        queueViewModel.MessageCountText = amountOfMessages < numberOfMessages
            ? $"Found {amountOfMessages} of totally {numberOfMessages} messages(s)"
            : $"Found {numberOfMessages} messages(s)";

        queueViewModel.CategoryName = "Storage - Queue";
        queueViewModel.StorageName = storageAccount;
        queueViewModel.TenantId = subscription.TenantId;
        queueViewModel.LinkToAzurePortal = linkToAzurePortal;
        queueViewModel.LinkToAzurePortalMessages = linkToAzurePortalMessages;
        queueViewModel.Location = ActionHelper.GetLocationDisplayName(subscription, sa.Location);
        queueViewModel.ResourceGroupName = resourceGroup;
        queueViewModel.SubscriptionName = subscriptionName;
        queueViewModel.SubscriptionId = subscription.SubscriptionId;
        queueViewModel.Uri = queue.Uri;
        queueViewModel.EncodeMessage = queue.EncodeMessage;
        queueViewModel.QueueLength = queue.Length;

        // A missing time shows as "N/A"; the insertion time is shown in local time.
        queueViewModel.FirstMessageInsertionTime = queue.FirstMessageInsertionTime == null ? "N/A" : DateTimes.ToFormattedDateTime(queue.FirstMessageInsertionTime.Value.LocalDateTime, settingsModel.CultureInfo);
        // Shows the absolute distance between now and the first message's expiry. Duration() drops
        // the sign, so an expiry one hour ahead and one hour past both read as one hour.
        queueViewModel.FirstMessageExpirationTime = queue.FirstMessageExpirationTime == null ? "N/A" : TimeSpans.ToReadableString(TimeSpans.Floor((DateTime.Now.ToUniversalTime() - queue.FirstMessageExpirationTime.Value.UtcDateTime).Duration(), 1), 1, TimeSpans.DisplayFormat.HoursMinutesSeconds);

        queueViewModel.Tags = ServiceApi.GetTags2(sa.Tags);

        queueViewModel.Pagination.GeneratePages();
        // Only the messages of the requested page are rated, against the same limits used for the
        // depth status below.
        queueViewModel.Messages =
            EvaluatedQueueMessages(messages, limits, settingsModel);

        // The queue depth is rated as the monitoring does; a limit of -1 is disabled.
        if (limits.ErrorLimit > -1 && queue.Length > limits.ErrorLimit)
            queueViewModel.StatusCode = ResourceStatusCode.Error;
        else if (limits.WarningLimit > -1 && queue.Length > limits.WarningLimit)
            queueViewModel.StatusCode = ResourceStatusCode.Warning;

        // The page shows the same limits that were used to rate the queue and its messages.
        queueViewModel.WarningLimit = limits.WarningLimit;
        queueViewModel.ErrorLimit = limits.ErrorLimit;
        queueViewModel.ErrorTimeSpan =
            TimeSpans.ToReadableString(limits.ErrorTimeSpan, 1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
        queueViewModel.WarningTimeSpan =
            TimeSpans.ToReadableString(limits.WarningTimeSpan, 1, TimeSpans.DisplayFormat.HoursMinutesSeconds);

        return queueViewModel;
    }

    /// <summary>
    /// HttpUtility.UrlEncode turns '/' into %2f and spaces into '+', so the whole resource id
    /// becomes one path segment.
    /// </summary>
    private static string UrlEncode(StorageAccount storageAccount)
    {
        var encoded = System.Web.HttpUtility.UrlEncode(storageAccount.Id);

        return encoded;
    }

    /// <summary>
    /// The message body arrives as bytes and is sent as a UTF-8 decoded string; byte sequences that
    /// are not valid UTF-8 become replacement characters.
    /// </summary>
    internal static void ActionPostMessage(StorageManager manager, Models.Data.QueueMessageData message)
    {
        manager.SendMessageToQueue(message.QueueName, System.Text.Encoding.UTF8.GetString(message.Message));
    }

    /// <summary>
    /// Deletes a single message through the batch delete call by wrapping its id in a one-item
    /// list.
    /// </summary>
    internal static void DeleteQueueMessage(StorageManager manager, string queueName, string queueMessageId)
    {
        manager.DeleteQueueMessages(queueName, new List<string> { queueMessageId });
    }

    /// <summary>
    /// Same gzip-to-memory pattern as DownloadBlob, named by the message id; the GZipStream is
    /// disposed before ToArray so the compressed data is complete.
    /// </summary>
    internal static Gallerel.Libraries.Models.Generic.File.Transfer DownloadQueueMessage(
        StorageManager manager,
        string queueName,
        string queueMessageId)
    {
        var fileTransfer = new Gallerel.Libraries.Models.Generic.File.Transfer
        {
            ContentType = "application/octet-stream",
            Format = Gallerel.Libraries.Models.Generic.File.FileFormat.RAW
        };

        using (var ms = new MemoryStream())
        {
            using (var gzipStream = new GZipStream(ms, CompressionMode.Compress))
            {
                manager.DownloadQueueMessage(gzipStream, queueName, queueMessageId);
            }

            var fileContents = ms.ToArray();
            fileTransfer.Size = fileContents.Length;
            fileTransfer.Content = fileContents;
            fileTransfer.Name = queueMessageId;
        }

        return fileTransfer;
    }

    /// <summary>
    /// Rates each message by its insertion time against cutoffs computed once. At or before now
    /// minus ErrorTimeSpan is Error; otherwise at or before now minus WarningTimeSpan is Warning.
    /// At 12:00 with a 1h error and 15m warning, a message from 10:59 is Error, one from 11:30 is
    /// Warning and one from 11:50 is OK.
    /// </summary>
    internal static List<QueueMessageRowViewModel> EvaluatedQueueMessages(
        List<Message> messages,
        TimeLimit timeLimit,
        SettingsModel settingsModel)
    {
        // This method uses the local clock. DateTimeOffset comparisons are by instant, so the
        // local offset does not change which cutoff a message passes.
        var utcNow = DateTimeOffset.Now;

        var allowedDate = DateTime.Now.Subtract(timeLimit.ErrorTimeSpan);
        var allowedDateExceeded = DateTime.Now.Subtract(timeLimit.WarningTimeSpan);

        var returnMessages = new List<QueueMessageRowViewModel>();
        DateTimeOffset test;

        foreach (var message in messages)
        {
            var statusCode = ResourceStatusCode.OK;
            var duration = string.Empty;

            // A message without an insertion time is treated as DateTimeOffset.MinValue, so it is
            // older than any cutoff and rated Error whenever the error threshold is not negative.
            test = message.FirstMessageInsertionTime == null ? DateTimeOffset.MinValue : message.FirstMessageInsertionTime.Value;

            duration = TimeSpans.ToReadableString(TimeSpans.Floor(utcNow.Subtract(test), 1), 1, TimeSpans.DisplayFormat.HoursMinutesSeconds);

            // IsQueueOld is inclusive, so a message exactly at the cutoff counts as old, unlike
            // the strict comparisons used for blobs and files.
            if (!(timeLimit.ErrorTimeSpan < TimeSpan.Zero) && IsQueueOld(test, allowedDate))
            {
                statusCode = ResourceStatusCode.Error;
            }
            else if (!(timeLimit.WarningTimeSpan < TimeSpan.Zero) && IsQueueOld(test, allowedDateExceeded))
            {
                statusCode = ResourceStatusCode.Warning;
            }

            returnMessages.Add(new QueueMessageRowViewModel
            {
                Id = message.Id,
                StatusCode = statusCode,
                Time = DateTimes.ToFormattedDateTime(test.LocalDateTime, settingsModel.CultureInfo),
                DateTime = DateTimes.ToFormattedDateTime(test, settingsModel.CultureInfo, true),
                Size = SourceHelper.ConvertBytesToHigher(message.Length == null ? 0 : message.Length.Value),
                Duration = duration
            });
        }

        return returnMessages;
    }

    /// <summary>
    /// True when lastModifiedDate is at or before allowedDate; DateTimeOffset.Compare compares the
    /// two as UTC instants.
    /// </summary>
    public static bool IsQueueOld(DateTimeOffset lastModifiedDate, DateTimeOffset allowedDate)
    {
        if (DateTimeOffset.Compare(lastModifiedDate, allowedDate) <= 0) return true;

        return false;
    }

    /// <summary>
    /// Chooses the time an item's age is measured from. Modified uses lastModifiedDate, and any
    /// other type uses createDate; a missing choice falls back to the other date. For example, type
    /// Created with no creation date but a modification at 10:00 uses 10:00.
    /// </summary>
    private static DateTimeOffset? GetStorageEvaluationTimeBasedOnType(TimeEvaluationType timeEvaluationType, DateTimeOffset? lastModifiedDate, DateTimeOffset? createDate)
    {
        var evaluationDateTime = createDate;
        if (timeEvaluationType == TimeEvaluationType.Modified)
        {
            evaluationDateTime = lastModifiedDate;
        }

        evaluationDateTime = evaluationDateTime ?? lastModifiedDate;

        // With both dates missing, the current time is returned. It is no earlier than the
        // caller's own clock reading, so the age is zero or below and the item is rated OK.
        if (!evaluationDateTime.HasValue)
        {
            _log.Error("Storage Item created Date and modified date are both null. using Utc Now as default fallback"); // not expected

            evaluationDateTime = DateTime.UtcNow;
        }

        return evaluationDateTime;
    }

    /// <summary>
    /// Per-row rating shared by blob and file detail rows, with the same strict,
    /// zero-on-parse-failure threshold rules as the resource rating. It also returns readable
    /// durations since modification and since creation.
    /// </summary>
    private static void EvaluationDetails(
        TimeEvaluationType timeEvaluationType,
        TimeSpan warningTimeSpan,
        TimeSpan errorTimeSpan,
        DateTimeOffset? lastModifiedDate,
        DateTimeOffset? createDate,
        out ResourceStatusCode statusCode,
        out string durationSinceModified,
        out string durationSinceCreation)
    {
        var utcNow = DateTimeOffset.UtcNow;

        statusCode = ResourceStatusCode.OK;

        var evaluationDateTime = GetStorageEvaluationTimeBasedOnType(timeEvaluationType, lastModifiedDate, createDate);

        var age = utcNow.Subtract(evaluationDateTime!.Value);

        if (!(errorTimeSpan < TimeSpan.Zero) && errorTimeSpan < age)
        {
            statusCode = ResourceStatusCode.Error;
        }
        else if (!(warningTimeSpan < TimeSpan.Zero) && statusCode != ResourceStatusCode.Error &&
                 warningTimeSpan < age)
        {
            statusCode = ResourceStatusCode.Warning;
        }

        // A missing date is measured from DateTime.MinValue, so the duration shows the full span
        // since year 1 instead of being blank.
        durationSinceModified = TimeSpans.ToReadableString(
            TimeSpans.Floor(utcNow.Subtract(lastModifiedDate ?? DateTime.MinValue), 1), 1,
            TimeSpans.DisplayFormat.HoursMinutesSeconds);

        durationSinceCreation = TimeSpans.ToReadableString(
            TimeSpans.Floor(utcNow.Subtract(createDate ?? DateTime.MinValue), 1), 1,
            TimeSpans.DisplayFormat.HoursMinutesSeconds);
    }
}
