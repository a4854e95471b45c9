using Gallerel.Agent.Azure.Helpers;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Data;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The storage routes: a queue's details and messages, blob containers' and file shares'
    /// items, their downloads and deletes, posting to a queue, and their thresholds. A storage
    /// item's application name is "subscription/resource group/storage account".
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// One page of a queue's messages with the queue as Azure has it, rated by the queue's thresholds.
        /// </summary>
        private QueueDetailsViewModel GetQueueDetails(string resourceName, string applicationName, int page)
        {
            var storage = AzureStorageHelper.GetStorageFromApplicationName(applicationName, out var settingsModel);
            var manager = AzureStorageHelper.CreateStorageManagerForStorage(applicationName, storage);
            return AzureStorageHelper.GetQueueMessages(resourceName, applicationName, settingsModel, storage, manager, page);
        }

        /// <summary>
        /// One page of a blob container's blobs, a file share's files or a queue's messages, each
        /// rated by its thresholds.
        /// </summary>
        public ApiCollection ListFiles(string resourceName, string categoryName, string applicationName, int page)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out _, out var resourceGroup, out _);
            if (response != null)
                return response;

            try
            {
                page = Math.Max(page, 1);
                if (categoryName == "Storage - Queue")
                    return View(GetQueueDetails(resourceName, applicationName, page), "QueueDetails");

                var storage = AzureStorageHelper.GetStorageFromApplicationName(applicationName, out var settingsModel);
                var subscription = ActionHelper.GetSubscription(settingsModel, applicationName, out _);
                var manager = AzureStorageHelper.CreateStorageManagerForStorage(applicationName, storage);

                switch (categoryName)
                {
                    case "Storage - Blob Container":
                        return View(AzureStorageHelper.GetBlobs(resourceName, page, settingsModel, subscription, storage, manager, resourceGroup), "BlobList");
                    case "Storage - File Share":
                        return View(AzureStorageHelper.GetFiles(resourceName, page, settingsModel, subscription, storage, manager, resourceGroup), "FileList");
                    default:
                        return Response_BadRequest("1", "Input data incorrect", $"The category '{categoryName}' has no items to list");
                }
            }
            catch (Exception ex)
            {
                return Failed($"list the items of the {categoryName} '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// A blob, file or queue message (gzip compressed), by its path or message id.
        /// </summary>
        public ApiCollection Download(string resourceName, string categoryName, string applicationName, string identifier) =>
            StorageItemAction(resourceName, categoryName, applicationName, identifier, "download", (manager, storage, name, category, item) =>
            {
                switch (category)
                {
                    case "Storage - Blob Container":
                        var container = GetBlobContainer(storage, name);
                        return AzureStorageHelper.DownloadBlob(ItemPath(item, container.Name), manager, container);
                    case "Storage - File Share":
                        var share = GetFileShare(storage, name);
                        return AzureStorageHelper.DownloadFile(ItemPath(item, share.Name), manager, share);
                    default:
                        return AzureStorageHelper.DownloadQueueMessage(manager, name, item);
                }
            });

        /// <summary>
        /// Deletes the blob or file the data names ({"identifier": path} or the path itself).
        /// </summary>
        public ApiCollection DeleteStorageItem(string resourceName, string categoryName, string applicationName, string data) =>
            StorageItemAction(resourceName, categoryName, applicationName, DataField(data, "identifier"), "delete", (manager, storage, name, category, item) =>
            {
                var container = category == "Storage - File Share" ? GetFileShare(storage, name).Name : GetBlobContainer(storage, name).Name;
                var path = ItemPath(item, container);
                var deleted = category == "Storage - File Share"
                    ? manager.DeleteFiles(container, new List<string> { path })
                    : manager.DeleteBlobs(container, new List<string> { path });

                return deleted.TryGetValue(path, out var done) && done
                    ? new Error { Title = "Success", Message = $"'{item}' was deleted from '{name}'" }
                    : new Error { Title = "Error", Message = $"'{item}' could not be deleted from '{name}'" };
            });

        /// <summary>
        /// Deletes the queue message the data names ({"identifier": id} or the id itself).
        /// </summary>
        public ApiCollection DeleteQueueMessage(string resourceName, string categoryName, string applicationName, string data) =>
            StorageItemAction(resourceName, categoryName, applicationName, DataField(data, "identifier"), "delete", (manager, storage, name, category, item) =>
            {
                AzureStorageHelper.DeleteQueueMessage(manager, name, item);
                return new Error { Title = "Success", Message = $"The message '{item}' was deleted from the queue '{name}'" };
            });

        /// <summary>
        /// Puts the data ({"message": text} or the text itself) on the queue.
        /// </summary>
        public ApiCollection PostMessage(string resourceName, string categoryName, string applicationName, string data) =>
            StorageItemAction(resourceName, categoryName, applicationName, DataField(data, "message"), "post", (manager, storage, name, category, item) =>
            {
                AzureStorageHelper.ActionPostMessage(manager, new QueueMessageData { QueueName = name, Message = Encoding.UTF8.GetBytes(item) });
                return new Error { Title = "Success", Message = $"The message was posted to the queue '{name}'" };
            });

        /// <summary>
        /// Runs an action on one item of a storage account's container, share or queue; an Error
        /// it gives is shown with Execute (or Exception, titled Error), anything else is the answer.
        /// </summary>
        private ApiCollection StorageItemAction(string resourceName, string categoryName, string applicationName, string item, string verb, Func<StorageManager, StorageAccountConfiguration, string, string, string, object> action)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out _, out _, out _);
            if (response != null)
                return response;

            if (string.IsNullOrWhiteSpace(item))
                return Response_BadRequest("-1", "Argument for the item is missing.", $"What to {verb} must be provided.");

            try
            {
                var storage = AzureStorageHelper.GetStorageFromApplicationName(applicationName, out _);
                var result = action(AzureStorageHelper.CreateStorageManagerForStorage(applicationName, storage), storage, resourceName, categoryName, Flurl.Url.Decode(item, false));

                return result is Error message
                    ? Executed(message.Title, message.Message, message.Title != "Error")
                    : Response_Ok(CreateCollection_SingleOk(result));
            }
            catch (Exception ex)
            {
                return Failed($"{verb} '{item}' of the {categoryName} '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// An item's path in its container or share: a listed item's path is its address's
        /// (".../container/folder/name"), the part after the container is the item's.
        /// </summary>
        private static string ItemPath(string identifier, string containerName)
        {
            var marker = "/" + containerName + "/";
            var index = identifier.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            return index < 0 ? identifier.TrimStart('/') : identifier.Substring(index + marker.Length);
        }

        private static BlobContainerSettings GetBlobContainer(StorageAccountConfiguration storage, string displayName) =>
            storage.BlobContainers.FirstOrDefault(c => Strings.Compare(c.DisplayName, displayName, true))
            ?? throw new Exception($"Could not find any storage account Blob Container configuration matching from the Resource Name: {displayName}");

        private static FileShareSettings GetFileShare(StorageAccountConfiguration storage, string displayName) =>
            storage.FileShares.FirstOrDefault(s => Strings.Compare(s.DisplayName, displayName, true))
            ?? throw new Exception($"Could not find any storage account File Share configuration matching from the Resource Name: {displayName}");

        /// <summary>
        /// Saves a blob container's settings (a BlobContainerSettings).
        /// </summary>
        public ApiCollection SaveSpecificBlob(string resourceName, string categoryName, string applicationName, string data) =>
            SaveStorage(resourceName, categoryName, applicationName, (storage, name) =>
            {
                var given = JsonConvert.DeserializeObject<BlobContainerSettings>(data);
                given.DisplayName = name;
                GetBlobContainer(storage, name).Update(given);
            });

        /// <summary>
        /// Saves a file share's settings (a FileShareSettings).
        /// </summary>
        public ApiCollection SaveSpecificFile(string resourceName, string categoryName, string applicationName, string data) =>
            SaveStorage(resourceName, categoryName, applicationName, (storage, name) =>
            {
                var given = JsonConvert.DeserializeObject<FileShareSettings>(data);
                given.DisplayName = name;
                GetFileShare(storage, name).Update(given);
            });

        /// <summary>
        /// Saves a queue's own thresholds (a SpecificQueueSettings); a queue without them gets them.
        /// </summary>
        public ApiCollection SaveSpecificQueue(string resourceName, string categoryName, string applicationName, string data) =>
            SaveStorage(resourceName, categoryName, applicationName, (storage, name) =>
            {
                var given = JsonConvert.DeserializeObject<SpecificQueueSettings>(data);
                given.Name = name;
                var specific = storage.Queue.SpecificQueues.FirstOrDefault(q => Strings.Compare(q.Name, name));
                if (specific == null)
                    storage.Queue.SpecificQueues.Add(given);
                else
                    specific.Update(given);
            });

        private ApiCollection SaveStorage(string resourceName, string categoryName, string applicationName, Action<StorageAccountConfiguration, string> change)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out _, out var accountName);
            if (response != null)
                return response;

            try
            {
                var name = resourceName;
                SaveSubscription(subscription, saved => change(AzureStorageHelper.GetStorageFromSubscription(saved, accountName), name));
                return Executed("Success", $"The settings of the {categoryName} '{resourceName}' were saved");
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentNullException)
            {
                return Response_BadRequest("400", "Bad Settings", ex.Message);
            }
            catch (Exception ex)
            {
                return Failed($"save the {categoryName} '{resourceName}'", ex);
            }
        }
    }
}
