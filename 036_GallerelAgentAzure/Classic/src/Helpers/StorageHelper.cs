/*
 * Turns the storage account configurations of one subscription into monitoring Resource entries
 * added to a Source. CreateStorageResources picks the enabled accounts whose subscription id
 * matches and adds one account-level resource for each, with a status that reflects configuration
 * gaps or fetch exceptions. Unless that account is Unavailable, it then adds a child resource for
 * each enabled file share, each enabled blob container and each listed queue. File shares and blob
 * containers are judged by how old their items are against parsed error and warning spans. Queues
 * are judged by depth and by the age of their first message, against limits that a matching
 * specific-queue setting can override.
 */
using Azure.Storage.Files.Shares.Models;
using VALRITO.Libraries.Azure.Models.Generic.Storage;
using VALRITO.Libraries.Azure.Models.Storage;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Contracts.DataContracts;
using Gallerel.Agent.Azure.Base.Models.Settings;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.Settings.RemoteConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Gallerel.Agent.Azure.Helpers
{
    public class StorageHelper
    {
        /// <summary>
        /// Used by the evaluators to log per-item failures, which are swallowed so that one bad
        /// file or blob does not stop the rest from being evaluated.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Storage Helper");


        /// <summary>
        /// The incoming applicationId comes back unchanged only when no setting matches. Otherwise
        /// the result is the account-level application id of the last matched account. Subscription
        /// ids are matched ignoring case.
        /// </summary>
        internal static int CreateStorageResources(Source source, int applicationId, SubscriptionSettings subscription,
            List<StorageAccountConfiguration> storages)
        {
            foreach (var setting in storages.Where(s => s.Enabled && Strings.Compare(s.SubscriptionId, subscription.SubscriptionId, true)))
            {
                // This first lookup passes a null account name, so the account-level resource is
                // grouped under subscription and resource group only.
                applicationId = SourceHelper.GetOrAddApplication(source, subscription.DisplayName, setting.ResourceGroupName, null);

                var resource = new Resource
                {
                    ApplicationId = applicationId,
                    CategoryId = 1,
                    Name = setting.AccountName,
                    StatusCode = ResourceStatusCode.Ok,
                    LogText = "",
                    Description = setting.Description,
                };

                // Order matters. Missing names or a storage-level exception make the account
                // Unavailable and win over everything else. Otherwise only the first non-null of
                // the blob, file and queue exceptions is reported as Error, so a second failure's
                // message is not shown.
                if (setting.StorageException != null || string.IsNullOrEmpty(setting.ResourceGroupName) || string.IsNullOrEmpty(setting.AccountName) ||
                    string.IsNullOrEmpty(subscription.DisplayName))
                {
                    // AccountName may be empty in this branch, so the setting's own Name is used
                    // instead.
                    resource.Name = setting.Name;
                    resource.StatusCode = ResourceStatusCode.Unavailable;
                    resource.LogText = "There are one or more problems with this storage configuration. Sync your view and check the monitoring configuration: '" +
                                       setting.ResourceGroupName + "', Storage name: '" + setting.AccountName + "', Subscription name: '" + subscription.DisplayName + "'";
                }
                else if (setting.BlobException != null)
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = "There are one or more problems with this storage configuration. Message: '" + setting.BlobException.Message + "'";
                }
                else if (setting.FileException != null)
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = "There are one or more problems with this storage configuration. Message: '" + setting.FileException.Message + "'";
                }
                else if (setting.QueueException != null)
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = "There are one or more problems with this storage configuration. Message: '" + setting.QueueException.Message + "'";
                }

                source.Resources.Add(resource);

                // This second lookup includes the account name, and the id it returns parents the
                // share, container and queue resources below.
                applicationId = SourceHelper.GetOrAddApplication(source, subscription.DisplayName, setting.ResourceGroupName,
                    setting.AccountName);

                // An Error account still gets its children. A file exception is also passed on to
                // each share, so every enabled share shows it as Unavailable.
                if (resource.StatusCode != ResourceStatusCode.Unavailable)
                {
                    foreach (var resourceSetting in setting.FileShares.Where(x => x.Enabled))
                    {
                        source.Resources.Add(GetStorageFileShare(resourceSetting, applicationId, setting.FileException));
                    }

                    foreach (var resourceSetting in setting.BlobContainers.Where(x => x.Enabled))
                    {
                        source.Resources.Add(GetStorageBlob(resourceSetting, applicationId));
                    }

                    var queueResources = GetStorageQueues(setting, applicationId);
                    source.Resources.AddRange(queueResources);

                    // Every resource from GetStorageQueues has category 6. A specific queue with
                    // no returned resource of the same name (ignoring case) gets an Unavailable
                    // placeholder instead of being silently dropped.
                    foreach (var specificSetting in setting.Queue.SpecificQueues)
                    {
                        if (!queueResources.Any(r => r.CategoryId == 6 && Strings.Compare(r.Name, specificSetting.Name, true)))
                        {
                            source.Resources.Add(new Resource
                            {
                                ApplicationId = applicationId,
                                CategoryId = 6,
                                Name = specificSetting.Name,
                                StatusCode = ResourceStatusCode.Unavailable,
                                LogText = "This specifically monitored Storage Queue was not found in the list of Storage Queues to monitor"
                            });
                        }
                    }
                }
            }

            // Only the last matched account's application id survives the loop.
            return applicationId;
        }

        /// <summary>
        /// Reports the worst age status among the share's files. An evaluation exception or a null
        /// file list makes the share Unavailable.
        /// </summary>
        private static Resource GetStorageFileShare(FileShareSettings fileShare, int applicationId, Exception fileException)
        {
            var dtNow = DateTimeOffset.UtcNow;

            // If a parse fails, the out value is TimeSpan.Zero. Zero passes the >= Zero checks
            // below, so only a parsed negative span turns a threshold off.
            TimeSpan.TryParse(fileShare.ErrorTimeSpan, out var error);
            TimeSpan.TryParse(fileShare.WarningTimeSpan, out var warning);

            var result = ResourceStatusCode.Ok;
            var message = "";

            // A file exception takes precedence over a null file list, so the message shows the
            // underlying cause.
            if (fileException != null)
            {
                result = ResourceStatusCode.Unavailable;
                message = "File share '" + fileShare.Name + "' and/or folder '" + fileShare.Folder + "' could not be evaluated. Message: " + fileException.Message;
            }
            else if (fileShare.Files == null)
            {
                result = ResourceStatusCode.Unavailable;
                message = "File share '" + fileShare.Name + "' and/or folder '" + fileShare.Folder + "' does not exists or is not available. Check configuration and user rights assignment";
            }
            else
            {
                foreach (var file in fileShare.Files)
                {
                    try
                    {
                        // The creation date is used unless the evaluation type is Modified. Either
                        // way, a null falls back to LastModifiedDate.
                        var time = file.CreateDate;

                        if (fileShare.TimeEvaluationType == TimeEvaluationType.Modified)
                        {
                            time = file.LastModifiedDate;
                        }

                        time = time ?? file.LastModifiedDate;

                        if (!time.HasValue)
                        {
                            _log.Error("File created Date and modified date are null. using Utc Now as default fallback");
                            // Falling back to now gives an age of zero, which cannot exceed any
                            // non-negative threshold, so such a file never raises the status.
                            time = dtNow;
                        }

                        var diff = dtNow.Subtract(time.Value);

                        // Example: with ErrorTimeSpan "01:00:00", a file created 90 minutes ago
                        // has diff 1:30 > 1:00, so the result is Error. Error is final, so the
                        // loop stops. A warning does not stop it, so a later file can still raise
                        // it to Error.
                        if (error >= TimeSpan.Zero && error < diff)
                        {
                            result = ResourceStatusCode.Error;
                            message = "Found file(s) that have been in the specified folder for longer than the error threshold time span";
                            break;
                        }

                        if (warning >= TimeSpan.Zero && result != ResourceStatusCode.Error && warning < diff)
                        {
                            result = ResourceStatusCode.Warning;
                            message = "Found file(s) that have been in the specified folder for longer than the warning threshold time span Warning";
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing file is logged and skipped; it does not change the share's
                        // status.
                        _log.Error("Encountered Error while trying to get/evaluate StorageFileShares. File: " + file.Name, ex);
                    }
                }
            }

            // CategoryId 4 is the category this code gives to file-share resources, and Name comes
            // from DisplayName rather than the share name.
            return new Resource
            {
                CategoryId = 4,
                ApplicationId = applicationId,
                Description = fileShare.Description,
                LogText = message,
                Name = fileShare.DisplayName,
                StatusCode = result
            };
        }

        /// <summary>
        /// Works like the file-share evaluator, but each blob item carries either a StorageBlob or
        /// an Exception. An exception sets Unavailable without stopping the loop, so the final
        /// status depends on item order. A later warning can replace Unavailable, and a later
        /// exception can replace a warning.
        /// </summary>
        private static Resource GetStorageBlob(BlobContainerSettings blobContainer, int applicationId)
        {
            var dtNow = DateTimeOffset.UtcNow;

            TimeSpan.TryParse(blobContainer.ErrorTimeSpan, out var error);
            TimeSpan.TryParse(blobContainer.WarningTimeSpan, out var warning);

            var result = ResourceStatusCode.Ok;
            var message = "";

            foreach (var item in blobContainer.Blobs)
            {
                try
                {
                    // The null-conditional reads leave time null when StorageBlob is null. Time is
                    // only used in the branch where StorageBlob is present.
                    var time = item.StorageBlob?.CreateDate;

                    if (blobContainer.TimeEvaluationType == TimeEvaluationType.Modified)
                    {
                        time = item.StorageBlob?.LastModifiedDate;
                    }

                    time = time ?? item.StorageBlob?.LastModifiedDate;

                    if (item.Exception != null)
                    {
                        result = ResourceStatusCode.Unavailable;
                        message = "Failed to evaluate Blob storage, " + item.Exception.Message;
                    }
                    else if (item.StorageBlob != null)
                    {
                        if (!time.HasValue)
                        {
                            _log.Error("Blob created Date and modified date are both null. using Utc Now as default fallback");

                            time = dtNow;
                        }

                        var diff = dtNow.Subtract(time.Value);

                        // The same threshold rules apply as for file shares: strict greater-than
                        // against non-negative spans, with Error ending the scan.
                        if (error >= TimeSpan.Zero && error < diff)
                        {
                            result = ResourceStatusCode.Error;
                            message = "Found blob(s) that have been in the specified blob container for longer than the error threshold time span";
                            break;
                        }

                        if (warning >= TimeSpan.Zero && result != ResourceStatusCode.Error && warning < diff)
                        {
                            result = ResourceStatusCode.Warning;
                            message = "Found blob(s) that have been in the specified blob container for longer than the warning threshold time span";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The null-conditional chain keeps the log call from throwing again when the
                    // item or its blob is null.
                    _log.Error("Encountered Error while trying to get/evaluate StorageBlob. Blob: " + item?.StorageBlob?.Name, ex);
                }
            }

            return new Resource
            {
                CategoryId = 5,
                ApplicationId = applicationId,
                Description = blobContainer.Description,
                LogText = message,
                Name = blobContainer.DisplayName,
                StatusCode = result
            };
        }

        /// <summary>
        /// Builds one resource per queue in storage.Queue.Queues. Specific-queue settings that name
        /// no listed queue are handled by the caller.
        /// </summary>
        private static List<Resource> GetStorageQueues(StorageAccountConfiguration storage, int applicationId)
        {
            var dtNow = DateTimeOffset.UtcNow;

            var resources = new List<Resource>();

            foreach (Queue queue in storage.Queue.Queues)
            {
                var result = ResourceStatusCode.Ok;
                var message = "";

                // The account's queue settings act as the default TimeLimit. A specific setting
                // whose name matches this queue replaces both the limits and the description.
                TimeLimit limit = storage.Queue;

                // Matching here ignores case, as does the missing-queue check in
                // CreateStorageResources.
                var specificSettings = storage.Queue.SpecificQueues.Where(x => Strings.Compare(x.Name, queue.Name, true)).FirstOrDefault();

                var description = storage.Queue.Description;

                if (specificSettings != null)
                {
                    limit = specificSettings;
                    description = specificSettings.Description;

                }

                // An empty queue stays Ok with an empty message, whatever its limits and message
                // age.
                if (queue.Length > 0)
                {
                    // A limit of -1 turns the check off, and comparisons are strict. Example: with
                    // ErrorLimit 100, a depth of 100 is not an error but 101 is.
                    if (limit.ErrorLimit > -1 && queue.Length > limit.ErrorLimit)
                    {
                        result = ResourceStatusCode.Error;
                        message = string.Format("Too many messages detected. The Queue depth is above the error threshold of '{0}' messages", limit.ErrorLimit);
                    }
                    else if (limit.WarningLimit > -1 && queue.Length > limit.WarningLimit)
                    {
                        result = ResourceStatusCode.Warning;
                        message = string.Format("Too many messages detected. The Queue depth is above the warning threshold of '{0}' messages", limit.WarningLimit);
                    }

                    //Check messages
                    if (queue.FirstMessageInsertionTime.HasValue)
                    {
                        // The age checks run after the depth checks. An age error overrides a
                        // depth warning and its message. An age warning only applies while the
                        // result is below Error, so a depth error keeps its message.
                        if (limit.ErrorTimeSpan >= TimeSpan.Zero && limit.ErrorTimeSpan < dtNow.Subtract(queue.FirstMessageInsertionTime ?? dtNow))
                        {
                            result = ResourceStatusCode.Error;
                            message = string.Format("First message on the Queue is older than the error threshold of '{0}'", limit.ErrorTimeSpan);
                        }
                        else if (limit.WarningTimeSpan >= TimeSpan.Zero && result < ResourceStatusCode.Error && limit.WarningTimeSpan < dtNow.Subtract(queue.FirstMessageInsertionTime ?? dtNow))
                        {
                            // Example: with WarningTimeSpan 00:10 and the first message inserted
                            // 15 minutes ago, a queue within its depth limits becomes Warning with
                            // this message.
                            result = ResourceStatusCode.Warning;
                            message = string.Format("First message on the Queue is older than the warning threshold of '{0}'", limit.WarningTimeSpan);
                        }
                    }
                }
                
                // A null description becomes an empty string. Shares and blobs pass their
                // Description through as it is.
                description = description ?? "";

                resources.Add(new Resource
                    {
                        CategoryId = 6,
                        ApplicationId = applicationId,
                        Description = description,
                        LogText = message,
                        Name = queue.Name,
                        StatusCode = result
                    });
                
            }

            return resources;
        }
    }
}
