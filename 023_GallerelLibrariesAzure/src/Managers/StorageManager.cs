using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using log4net;

using Flurl;

using Azure;
using Azure.Core;
using Azure.Storage.Blobs;
using Azure.Storage.Queues;
using Azure.Storage.Files.Shares;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Queues.Models;
using Azure.Storage.Files.Shares.Models;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Azure.Models.Storage;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Connections.Interfaces;

namespace Gallerel.Libraries.Azure.Managers
{
    public class StorageManager : _BaseResourceManager, IStorageManager
    {
        private readonly static ILog _log = LogManager.GetLogger("Storage Manager");
        private string connectionString;

        /// <summary>
        /// The connection string is used for every share, blob and queue call. Only the account
        /// listing goes through the management connection.
        /// </summary>
        public StorageManager(IAzureApiConnection azureConnectionManager, string subscriptionId, string connectionString) : base(azureConnectionManager, subscriptionId, null, null)
        {
            // This is Azure Storage Account Connection String.
            // Key 1 / Connection String  
            this.connectionString = connectionString;
        }

        public List<StorageAccount> GetAllStorageAccounts()
        {
            // The account listing uses the management API with a fixed API version. The connection
            // string is not involved.
            return GetList<StorageAccount>($"subscriptions/{_subscriptionId}/providers/Microsoft.Storage/storageAccounts", ApiVersion.V_2019_06_01);
        }


        public List<StorageAccount> GetAllStorageAccountsForResourceGroup(string resourceGroupName)
        {
            return GetList<StorageAccount>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Storage/storageAccounts", ApiVersion.V_2019_06_01);
        }

        public StorageAccount GetStorageAccount(string resourceGroupName, string accountName)
        {
            return Get<StorageAccount>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Storage/storageAccounts/{accountName}", ApiVersion.V_2019_06_01);
        }

        /// <summary>
        /// Lists files in an Azure File Share, with optional filtering/recursion/hydration.
        /// </summary>
        /// <param name="shareName">File share name.</param>
        /// <param name="directoryPath">Start directory ("/" = root).</param>
        /// <param name="settings">Options for filtering and enumeration.</param>
        /// <returns>List of discovered files. If <see cref="AzureAgentFileShareOptions.HydrateAfterFilter"/> is false,
        /// metadata properties may be missing; set HydrateAfterFilter = true to fetch them.</returns>
        public List<StorageFile> ListFiles(string shareName, string directoryPath, AzureAgentFileShareOptions settings)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            // 1) Client
            var options = new ShareClientOptions();
            // Retries back off exponentially from 400 ms, capped at 8 s between attempts.
            // NetworkTimeout limits each single attempt, not the whole call.
            options.Retry.MaxRetries = settings.RetryMaxRetries;
            options.Retry.Mode = RetryMode.Exponential;
            options.Retry.Delay = TimeSpan.FromMilliseconds(400);
            options.Retry.MaxDelay = TimeSpan.FromSeconds(8);
            options.Retry.NetworkTimeout = TimeSpan.FromSeconds(settings.TryTimeoutSeconds);

            // These options apply only to the client used for listing and hydration. The download
            // and delete methods build clients with defaults.
            var shareClient = GetShareClient(shareName, options);


            // 2) Rot vs subkatalog
            var startDir = GetStartDirectoryOrThrow(shareName, shareClient, directoryPath);

            // 3) Lista rekursivt
            var excludeRegex = string.IsNullOrWhiteSpace(settings.ExcludeFolderPattern)
                ? null
                : new Regex(settings.ExcludeFolderPattern, RegexOptions.IgnoreCase);

            var results = ListInternal(
                startDir,
                settings.IncludeChildFolders,
                excludeRegex,
                settings.PageSizeHint,
                settings.MaxDepth);

            // 4) Filtrera på namn/storlek
            var filtered = FilterBasic(results, settings);

            // 5) Hypritavo properties (valfritt)
            if (settings.HydrateAfterFilter && filtered.Count > 0)
            {
                // Hydration runs after filtering, so files that were filtered out cost no extra
                // requests.
                HydrateInternal(shareClient, filtered, settings.HydrationDegreeOfParallelism);
            }

            return filtered;
        }

        /// <summary>
        /// Gets file items, with optional paging
        /// </summary>
        /// <param name="shareName">Name of the Azure file share</param>
        /// <param name="directoryName">Directory on share</param>
        /// <param name="totalNumberOfItems">total files belonging to a filter</param>
        /// <param name="numberOfItems">max files to return</param>
        /// <param name="page">The page of files to return</param>
        /// <returns>List of StorageFile</returns>        
        public List<StorageFile> ListFilesWithPagination(AzureAgentFileShareOptions azureAgentFileShareOptions,
                    string shareName, string directoryName, out int totalNumberOfItems, int numberOfItems = -1, int page = 1)
        {
            var ListOfStorageFiles = ListFiles(shareName, directoryName, azureAgentFileShareOptions);
            // The total is counted after filtering and before the page slice.
            totalNumberOfItems = ListOfStorageFiles.Count();

            if (numberOfItems > -1)
            {
                // Example: numberOfItems 10 and page 3 skip 20 and take 10. The total is counted
                // before slicing, and -1 returns everything.
                ListOfStorageFiles = ListOfStorageFiles.Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();
            }

            return ListOfStorageFiles;
        }

        /// <summary>
        /// Downloads file from Azure shares to a stream.
        /// </summary>
        /// <param name="stream">The destination stream to write to.</param>
        /// <param name="shareName">The shares name.</param>
        /// <param name="filePath">The file path.</param>
        public async Task DownloadFileAsync(Stream stream, string shareName, string filePath)
        {
            try
            {
                var shareClient = GetShareClient(shareName);

                // filePath is resolved relative to the share root. Leading folders are part of the
                // path.
                var fileClient = TryGetRootDirectory(shareName, shareClient).GetFileClient(filePath);

                // Check if the file exists
                if (!((await fileClient.ExistsAsync()).Value))
                {
                    throw new Exception($"File: {filePath} does not exist within the shares: {shareName}");
                }

                // The content is copied from the stream's current position, and that position is
                // not reset afterwards.
                using var download = (await fileClient.DownloadAsync()).Value;
                await download.Content.CopyToAsync(stream);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to get/download file from FileShare: {shareName} File: {filePath}";
                _log.Error(errorMessage, ex);
                // The original exception is kept as the inner exception, and its message is logged
                // once here.
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// DEPRECATED: Downloads file from Azure shares
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="shareName">Name of the shares.</param>
        /// <param name="filePath">The file path.</param>
        /// <exception cref="Exception">Failed to get/download file from FileShare: {shareName} File: {filePath}</exception>
        [Obsolete("This DownloadFile( ) is Deprecated, please use GetDownloadFileInfo( ) instead.")]
        public void DownloadFile(Stream stream, string shareName, string filePath)
        {
            try
            {
                // The download response stream is copied synchronously into the caller's stream.
                using var file = GetShareFileDownloadInfo(shareName, filePath);
                file.Content.CopyTo(stream);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Download file from FileShare: {shareName} File: {filePath}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }

        }

        /// <summary>
        /// Get file download information, like stream and content type.
        /// </summary>
        /// <param name="shareName">Name of the shares.</param>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public ShareFileDownloadInfo GetDownloadFileInfo(string shareName, string filePath)
        {
            try
            {
                // The caller owns the returned download info and must dispose its Content stream.
                return GetShareFileDownloadInfo(shareName, filePath);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to get GetDownloadFileInfo. FileShare: {shareName} File: {filePath}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Delete File from shares
        /// </summary>
        /// <param name="shareName">The shares name.</param>
        /// <param name="listOfFileFullPath">List of File that should be deleted from shares root</param>        
        /// <exception cref="Exception">Failed to delete file from fileshares: {shareName}</exception>
        public Dictionary<string, bool> DeleteFiles(string shareName, List<string> listOfFileFullPath)
        {
            string filepath = "";
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            try
            {
                var shareClient = GetShareClient(shareName);

                var rootDir = TryGetRootDirectory(shareName, shareClient);

                foreach (var path in listOfFileFullPath)
                {
                    try
                    {
                        // This records the current path so that the outer catch message can name
                        // it.
                        filepath = path;

                        var file = rootDir.GetFileClient(path);

                        // A missing file is only logged. DeleteIfExists then returns false, so the
                        // path still gets a false entry.
                        if (!file.Exists())
                        {
                            _log.Error($"Failed to Delete File from FileShares: {shareName} File fullpath {path} does not exists");
                        }

                        bool fileDeleted = file.DeleteIfExists();
                        // A duplicate path makes Add throw. The catch below logs it and keeps the
                        // first entry.
                        result.Add(path, fileDeleted);
                    }
                    catch (Exception fileex)
                    {
                        _log.Error($"Failed to Delete File from FileShares: {shareName} File fullpath {path}", fileex);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Delete File from FileShares: {shareName}  File fullpath: {filepath}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Delete Files asynchronously from Azure File Share
        /// </summary>
        /// <param name="shareName">The Azure File Share name.</param>
        /// <param name="listOfFileFullPath">List of Files to be deleted from Azure File Share root</param>
        /// <returns>Dictionary of file path and deletion status</returns>
        public async Task<Dictionary<string, bool>> DeleteFilesAsync(string shareName, List<string> listOfFileFullPath)
        {
            string filepath = "";
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            try
            {
                var shareClient = GetShareClient(shareName);

                var rootDir = TryGetRootDirectory(shareName, shareClient);

                foreach (var path in listOfFileFullPath)
                {
                    try
                    {
                        filepath = path;

                        var file = rootDir.GetFileClient(path);

                        // As in DeleteFiles, a missing file is logged and recorded as false. The
                        // existence check stays synchronous even in this async method.
                        if (!file.Exists())
                        {
                            _log.Error($"Failed to Delete File Async from Azure File Shares. File Share: {shareName} File fullpath {path} does not exists");
                        }

                        bool fileDeleted = await file.DeleteIfExistsAsync();
                        result.Add(path, fileDeleted);
                    }
                    catch (Exception fileex)
                    {
                        _log.Error($"Failed to Delete File Async from Azure File Shares. File Share: {shareName} File {path}", fileex);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                var errorMessage = $"failed to delete file from fileshare: {shareName}  fullpath: {filepath}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        public ShareFileDownloadInfo GetShareFileDownloadInfo(string shareName, string filePath)
        {
            var shareClient = GetShareClient(shareName);
            var fileClient = TryGetRootDirectory(shareName, shareClient).GetFileClient(filePath);

            // Check if the file exists
            if (!fileClient.Exists())
            {
                // Existence is checked first so that a missing file gives a readable message. The
                // file can still vanish before Download.
                throw new Exception($"File: {filePath} does not exist within the File share: {shareName}");
            }

            return fileClient.Download();
        }


        /// <summary>
        /// Gets blob items
        /// </summary>
        /// <param name="blobContainerName">Name of the blob container</param>
        /// <param name="prefix">Blob filter</param>
        /// <returns>List of StorageBlob</returns>
        public List<StorageBlob> ListBlobs(string blobContainerName, string prefix = null)
        {
            var containerClient = TryGetBlobContainer(blobContainerName);

            // A prefix of "/" is treated as no prefix, because blob names do not start with a
            // slash.
            if ((string.IsNullOrWhiteSpace(prefix) || prefix == @"/"))
            {
                prefix = "";
            }

            var blobs = containerClient.GetBlobs(prefix: prefix);

            return GetBlobsFromContainer(containerClient.Uri.AbsoluteUri, blobs.ToList());
        }

        /// <summary>
        /// Upload file to blob in Azure storage
        /// </summary>
        /// <param name="path"></param>
        /// <param name="blobContainerName"></param>
        public void UploadBlob(string path, string blobContainerName)
        {
            try
            {
                var containerClient = TryGetBlobContainer(blobContainerName);
                // Only the file name becomes the blob name, so local folders are dropped and
                // same-named files overwrite each other. The true argument allows overwrite.
                string blobName = Path.GetFileName(path);
                var blobClient = containerClient.GetBlobClient(blobName);
                blobClient.Upload(path, true);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Put blob to BlobContainer: '{blobContainerName}', Path: '{path}'";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Upload file to blob in Azure storage
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="blobContainerName"></param>
        /// <param name="path"></param>
        public void UploadBlob(Stream stream, string blobContainerName, string path)
        {
            try
            {
                var containerClient = TryGetBlobContainer(blobContainerName);
                var blobClient = containerClient.GetBlobClient(path);
                // The stream is uploaded from its current position, and an existing blob is
                // overwritten.
                blobClient.Upload(stream, true);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Put blob to BlobContainer: '{blobContainerName}', Path: '{path}'";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Upload content to blob in Azure storage
        /// </summary>
        /// <param name="content"></param>
        /// <param name="blobContainerName"></param>
        /// <param name="path"></param>
        public void UploadBlob(string content, string blobContainerName, string path)
        {
            try
            {
                var containerClient = TryGetBlobContainer(blobContainerName);
                var blobClient = containerClient.GetBlobClient(path);
                // The string is stored as UTF-8 bytes, and an existing blob is overwritten.
                blobClient.Upload(BinaryData.FromString(content), true);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Put blob to BlobContainer: '{blobContainerName}', Path: '{path}'";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Gets blob items, with optional paging
        /// </summary>
        /// <param name="blobContainerName">Name of the Blob container</param>
        /// <param name="prefix">Blob filter</param>
        /// <param name="totalNumberOfItems">total blobs belonging to a filter</param>
        /// <param name="numberOfItems">max blobs to return</param>
        /// <param name="page">The page of blobs to return</param>
        /// <returns>List of StorageBlob</returns>        
        public List<StorageBlob> ListBlobsWithPagination(string blobContainerName, string prefix,
            out int totalNumberOfItems, int numberOfItems = -1, int page = 1)
        {
            var containerClient = TryGetBlobContainer(blobContainerName);

            // Same prefix rule as in ListBlobs: blank or "/" lists the whole container.
            if ((string.IsNullOrWhiteSpace(prefix) || prefix == @"/"))
            {
                prefix = "";
            }

            var allBlobs = containerClient.GetBlobs(prefix: prefix).ToList();
            // This is the total count under the prefix before paging, so callers can compute the
            // page count.
            totalNumberOfItems = allBlobs.Count();

            if (numberOfItems > -1)
            {
                // Every blob under the prefix is listed before slicing, so the cost does not
                // shrink with the page size. Example: page 2 of size 50 returns items 51 to 100.
                allBlobs = allBlobs.Skip((page - 1) * numberOfItems).Take(numberOfItems).ToList();
            }

            return GetBlobsFromContainer(containerClient.Uri.AbsoluteUri, allBlobs);
        }

        /// <summary>
        /// Downloads blob to stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="blobContainerName">Name of the blob container.</param>
        /// <param name="path">The path.</param>
        public void DownloadBlob(Stream stream, string blobContainerName, string path)
        {
            try
            {
                var containerClient = TryGetBlobContainer(blobContainerName);

                var blobClient = containerClient.GetBlobClient(path);

                if (!(blobClient.Exists()))
                {
                    throw new Exception("Blob: " + path + " does not exist within the Blob Container: " + blobContainerName);
                }

                blobClient.DownloadTo(stream);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to get/download blob from BlobContainer: {blobContainerName} Path: {path}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Downloads blob as string
        /// </summary>
        /// <param name="blobContainerName">Name of blob container.</param>
        /// <param name="path">The path of the file in blob container.</param>        
        public string DownloadBlob(string blobContainerName, string path)
        {
            try
            {
                var containerClient = TryGetBlobContainer(blobContainerName);

                var blobClient = containerClient.GetBlobClient(path);

                if (!(blobClient.Exists()))
                {
                    throw new Exception("Blob: " + path + " does not exist within the Blob Container: " + blobContainerName);
                }

                // The content is decoded as UTF-8 text, so binary blobs come back garbled.
                return blobClient.DownloadContent().Value.Content.ToString();
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to get/download blob from BlobContainer: {blobContainerName} Path: {path}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Downloads blob asynchronously to stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="blobContainerName">Name of the blob container.</param>
        /// <param name="path">The path.</param>
        public async Task DownloadBlobAsync(Stream stream, string blobContainerName, string path)
        {
            try
            {
                var containerClient = TryGetBlobContainer(blobContainerName);

                var blobClient = containerClient.GetBlobClient(path);

                // The existence check is synchronous even though the download is awaited.
                if (!(blobClient.Exists()))
                {
                    throw new Exception("Blob: " + path + " does not exist within the Blob Container: " + blobContainerName);
                }

                await blobClient.DownloadToAsync(stream);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to get/download blob from BlobContainer: {blobContainerName} Path: {path}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Deletes the blobs.
        /// </summary>
        /// <param name="blobContainerName">Name of the Blob Container</param>
        /// <param name="listOfPath">The list of blobs (paths)</param>        
        public Dictionary<string, bool> DeleteBlobs(string blobContainerName, List<string> listOfPath)
        {
            string path = "";
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            try
            {
                var containerClient = TryGetBlobContainer(blobContainerName);

                // The outer path variable is updated before the per-item try, so the outer error
                // message can name the blob being processed.
                foreach (var path2 in listOfPath)
                {
                    path = path2;
                    try
                    {
                        var blobClient = containerClient.GetBlobClient(path);

                        // Unlike the file-share deletes, a missing blob throws inside the per-item
                        // try. It is logged and gets no entry in the result at all.
                        if (!blobClient.Exists())
                        {
                            throw new Exception("Blob: " + path + " does not exist within the Blob Container: " + blobContainerName);
                        }

                        bool blobDeleted = blobClient.DeleteIfExists();
                        result.Add(path, blobDeleted);
                    }
                    catch (Exception blobex)
                    {
                        _log.Error($"Failed to Delete blob from Blob Container: {blobContainerName} path {path}", blobex);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to delete blob from Blob Container: {blobContainerName} Path: {path}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Gets the queues.
        /// </summary>        
        /// <param name="queueMessageEncoding">
        /// Messages can now be encoded so that we don’t need to use different clients. 
        /// This is enabled via a setting (Base64 encoding) and can be toggled at anytime, thus reading an unencoded message when configured to encode and vice versa is fine. 
        /// Note that this setting was based on the message encoding scheme which can be explicitly specified on construction.
        /// </param>
        /// <returns>List of Queue</returns>
        public List<Queue> GetQueues(bool queueMessageEncoding = false)
        {
            var storageQueues = new List<Queue>();

            try
            {
                // A new service client is built on every call from the stored connection string.
                var queueClient = new QueueServiceClient(this.connectionString);

                var queues = queueClient.GetQueues();

                foreach (var queueItem in queues)
                {
                    try
                    {
                        // A queue that fails to load is logged and skipped, so the list can be
                        // shorter than the service listing.
                        storageQueues.Add(CreateLocalQueueFromQueueItem(queueMessageEncoding, queueItem));
                    }
                    catch (Exception fileex)
                    {
                        _log.Error($"Failed to Get Queue: {queueItem.Name}", fileex);
                    }
                }

                return storageQueues;
            }
            catch (Exception ex)
            {
                var errorMessage = "Failed to get queues.";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Gets the queues.
        /// </summary>  
        /// <param name="queueMessageEncoding">
        /// Messages can now be encoded so that we don’t need to use different clients. 
        /// This is enabled via a setting (Base64 encoding) and can be toggled at anytime, thus reading an unencoded message when configured to encode and vice versa is fine. 
        /// Note that this setting was based on the message encoding scheme which can be explicitly specified on construction.
        /// </param>
        /// <returns>List of Queue</returns>
        public async Task<List<Queue>> GetQueuesAsync(bool queueMessageEncoding = false)
        {
            var queues = new List<Queue>();

            try
            {
                var queueClient = new QueueServiceClient(this.connectionString);

                var queueItems = queueClient.GetQueuesAsync();

                var queueItemsEnumerator = queueItems.GetAsyncEnumerator();

                // Each MoveNextAsync may fetch the next page of queue items from the service.
                while (await queueItemsEnumerator.MoveNextAsync())
                {
                    var queueItem = queueItemsEnumerator.Current;
                    try
                    {
                        queues.Add(CreateLocalQueueFromQueueItem(queueMessageEncoding, queueItem));
                    }
                    catch (Exception fileex)
                    {
                        _log.Error($"Failed to Get Queue: {queueItem.Name}", fileex);
                    }
                }

                return queues;
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to get Queues Async.";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Gets the queue.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>
        /// <param name="queueMessageEncoding">Whether to encode messages (base64 encoding) or not.</param>
        /// <returns></returns>
        public Queue GetQueue(string queueName, bool queueMessageEncoding = false)
        {
            Queue queue;
            try
            {
                // The encoding flag only sets how this client decodes. It has no effect on the
                // messages already stored.
                var queueClient = TryGetQueueClientWithMessageEncodingOption(queueName, out var maxMessagesCountToPeekOrReceive, queueMessageEncoding);

                var queueProperties = GetQueuePropertiesValue(queueClient);

                queue = new Queue
                {
                    Name = queueName,
                    Length = queueProperties.ApproximateMessagesCount,
                    EncodeMessage = queueMessageEncoding,
                    Metadata = queueProperties.Metadata,
                    Uri = queueClient.Uri,
                };

                SetFirstMessageInQueueDateTimeOffsetDetails(queue, queueClient, queueProperties.ApproximateMessagesCount);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to get Queue: {queueName}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }

            return queue;
        }

        /// <summary>
        /// Peeks the queue messages.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>
        /// <param name="messagesCountToPeek">The messages count to peek.</param>
        /// <returns></returns>
        public List<Message> PeekQueueMessages(string queueName, int? messagesCountToPeek = null)
        {
            List<Message> azureQueueMessages = new List<Message>();

            try
            {
                // Queue names are lowercase in the service. TryGetQueueClient lowercases the name
                // again, so this call is redundant but harmless.
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);

                // The count is approximate. A zero count skips the peek and returns an empty list,
                // without an error.
                if (GetQueuePropertiesValue(queueClient).ApproximateMessagesCount > 0)
                {
                    // A requested count is only honoured when it is below 32. Larger values fall
                    // back to 32, and zero or negative values are passed on to the service as they
                    // are.
                    if (messagesCountToPeek != null && messagesCountToPeek < maxMessagesCountToPeekOrReceive)
                    {
                        maxMessagesCountToPeekOrReceive = messagesCountToPeek.Value;
                    }

                    var queueMessages = queueClient.PeekMessages(maxMessagesCountToPeekOrReceive).Value.ToList();

                    azureQueueMessages = ConvertQueuePeekedMessagesToLocalMessages(queueMessages);
                }
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Peek Queue messages for {queueName}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }

            return azureQueueMessages;
        }

        /// <summary>
        /// Receive Queue messages so they become invisible for the default visibility timeout (30 seconds) and can be processed correctly in parallel.
        /// Visibility Timeout:
        /// Set this value to the amount of time you expect to need to process all messages before this message becomes visible again.
        /// If the message is not deleted, it will be processed the next time it is received.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>
        /// <param name="messagesCountToReceive">The messages count to receive.</param>
        /// <returns></returns>
        public List<ReceivedMessage> ReceiveQueueMessages(string queueName, int? messagesCountToReceive = null)
        {
            List<ReceivedMessage> azureQueueMessages = new List<ReceivedMessage>();

            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);

                if (GetQueuePropertiesValue(queueClient).ApproximateMessagesCount > 0)
                {
                    // Same cap as in PeekQueueMessages. Received messages become invisible for the
                    // service default timeout and are not deleted here.
                    if (messagesCountToReceive != null && messagesCountToReceive < maxMessagesCountToPeekOrReceive)
                    {
                        maxMessagesCountToPeekOrReceive = messagesCountToReceive.Value;
                    }

                    var queueMessages = queueClient.ReceiveMessages(maxMessagesCountToPeekOrReceive).Value.ToList();

                    azureQueueMessages = ConvertQueueReceivedMessagesToLocalReceivedMessages(queueMessages);
                }
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Peek Queue messages for {queueName}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }

            return azureQueueMessages;
        }

        /// <summary>
        /// Gets queue messages with paging
        /// </summary>
        /// <param name="queueName">name of queue</param>
        /// <param name="totalNumberOfItems">total messages in queue</param>
        /// <param name="numberOfItems">number of items in queue</param>
        /// <param name="page">the page of messages to peak</param>
        /// <returns></returns>
        public List<Message> PeekQueueMessagesWithPagination(string queueName, out int totalNumberOfItems,
                                                             int numberOfItems = -1, int page = 1)
        {
            List<Message> azureQueueMessages = new List<Message>();

            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);

                var queueProperties = GetQueuePropertiesValue(queueClient);
                totalNumberOfItems = queueProperties.ApproximateMessagesCount;

                if (totalNumberOfItems > 0)
                {
                    // The batch size is lowered to the approximate count. If more messages arrive
                    // before the peek, they are left out.
                    if (totalNumberOfItems < maxMessagesCountToPeekOrReceive)
                    {
                        maxMessagesCountToPeekOrReceive = totalNumberOfItems;
                    }
                    if (numberOfItems > 0 && page > 0)
                    {
                        // Paging here only slices the single peek batch, which is capped at 32
                        // messages. With numberOfItems 10, page 2 returns messages 11 to 20 of
                        // that batch. Any page that starts past message 32 comes back empty, even
                        // when totalNumberOfItems is larger.
                        var queueMessages = queueClient.PeekMessages(maxMessagesCountToPeekOrReceive).Value.ToList()
                                                       .Skip(numberOfItems * (page - 1))
                                                       .Take(numberOfItems).ToList();

                        azureQueueMessages = ConvertQueuePeekedMessagesToLocalMessages(queueMessages);
                    }
                    else
                    {
                        var queueMessages = queueClient.PeekMessages(maxMessagesCountToPeekOrReceive).Value.ToList();

                        azureQueueMessages = ConvertQueuePeekedMessagesToLocalMessages(queueMessages);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Peek queue messages with Pagination for {queueName}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }

            return azureQueueMessages;
        }

        /// <summary>
        /// Downloads a Queue msg with the specified messageId from a queue to a stream.
        /// </summary>
        /// <param name="stream">The stream to download the msg to.</param>
        /// <param name="queueName">The name of the queue.</param>
        /// <param name="messageId">The messageId of the queue msg to download.</param>

        public void DownloadQueueMessage(Stream stream, string queueName, string messageId)
        {
            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);

                // Only the first 32 visible messages are searched. A message beyond them, or one
                // that is currently invisible after a receive, is reported as not found.
                var message = queueClient.PeekMessages(maxMessagesCountToPeekOrReceive).Value.ToList().FirstOrDefault(msg => Strings.Compare(msg.MessageId, messageId));

                if (message == null)
                {
                    string errorMessage = $"Failed to Download message from Queue: {queueName}  MessageId: {messageId}";
                    _log.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // The body bytes are copied as stored. With Base64 off they are the raw message
                // text.
                var memoryStream = new MemoryStream(message.Body.ToArray());

                memoryStream.CopyTo(stream);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Download message from Queue: {queueName}  MessageId: {messageId}";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Deletes a Queue msg with the specified messageId from a queue.
        /// </summary>        
        /// <param name="queueName">he name of the queue.</param>
        /// <param name="messageId">The messageId of the queue msg to Delete.</param>
        public Dictionary<string, bool> DeleteQueueMessage(string queueName, string messageId)
        {
            return DeleteQueueMessages(queueName, new List<string>() { messageId });
        }

        /// <summary>
        /// Deletes a list of Queue msg with the specified messageIds from a queue.
        /// </summary>
        /// <param name="queueName">The name of the queue.</param>
        /// <param name="listOfMessagsIds">A list of messageId</param>
        public Dictionary<string, bool> DeleteQueueMessages(string queueName, List<string> listOfMessagsIds)
        {
            var messageId = "";
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);

                // The one-second visibility timeout hides the received messages only briefly.
                // Receiving is needed because DeleteMessage requires the pop receipt, and a peek
                // does not return one.
                var visibilityTimeout = TimeSpan.FromSeconds(1);
                // Only the first 32 visible messages are received. An id outside that batch is
                // reported as false even though it is still in the queue. Receiving also raises
                // the dequeue count of every message in the batch, not only the ones deleted.
                var queueMessages = queueClient.ReceiveMessages(maxMessagesCountToPeekOrReceive, visibilityTimeout).Value.ToList();

                foreach (var msgId in listOfMessagsIds)
                {
                    messageId = msgId;
                    try
                    {
                        // The lookup is against the received batch only, using the pop receipt
                        // from this same receive.
                        var queueMessage = queueMessages.FirstOrDefault(msg => Strings.Compare(msg.MessageId, messageId));

                        if (queueMessage != null)
                        {
                            queueClient.DeleteMessage(queueMessage.MessageId, queueMessage.PopReceipt);
                            result.Add(messageId, true);
                        }
                        else
                        {
                            // A duplicate id in the input makes Dictionary.Add throw. The inner
                            // catch logs it, and the first result for that id is kept.
                            result.Add(messageId, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"Failed to delete messages from Queue: {queueName} MessageId: {messageId}", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to delete messages from Queue: {queueName}.";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
            return result;
        }

        /// <summary>
        /// Sends the message to queue.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>
        /// <param name="message">The message.</param>
        /// <param name="visibilityTimeout">Specifies the duration of the visibility timeout of the newly created message. 
        /// The visibility timeout specifies the time that the message will be invisible. After the timeout expires, the message will become visible. 
        /// If not specified, the default value is 0.</param>
        /// <param name="timeToLive">Specifies the time-to-live interval for the message.
        /// Use Timespan.Zero to set the message expire immediately.
        /// Max: 7 days
        /// Default: 7 days
        /// If this parameter is omitted, the default time-to-live is seven days.</param>
        /// <param name="options">synontimeout -> Add <paramref name="options"/>.Retry.NetworkTimeout = new TimeSpan(0, 0, 5); synontimeout</param>
        public SendReceipt SendMessageToQueue(string queueName, string message, TimeSpan? visibilityTimeout = default, TimeSpan? timeToLive = default, QueueClientOptions options = null)
        {
            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive, options);

                // A null visibility or time-to-live leaves the choice to the service defaults.
                return queueClient.SendMessage(message, visibilityTimeout, timeToLive);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Post messages to Queue: {queueName}.";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Sends the message to queue.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>
        /// <param name="message">The message.</param>
        /// <param name="visibilityTimeout">Specifies the duration of the visibility timeout of the newly created message. 
        /// The visibility timeout specifies the time that the message will be invisible. After the timeout expires, the message will become visible. 
        /// If not specified, the default value is 0.</param>
        /// <param name="timeToLive">Specifies the time-to-live interval for the message.
        /// Use Timespan.Zero to set the message expire immediately.
        /// Max: 7 days
        /// Default: 7 days
        /// If this parameter is omitted, the default time-to-live is seven days.</param>
        /// <param name="options">synontimeout -> Add <paramref name="options"/>.Retry.NetworkTimeout = new TimeSpan(0, 0, 5); synontimeout</param>
        public async Task<SendReceipt> SendMessageToQueueAsync(string queueName, string message, TimeSpan? visibilityTimeout = default, TimeSpan? timeToLive = default, QueueClientOptions options = null)
        {
            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive, options);

                return await queueClient.SendMessageAsync(message, visibilityTimeout, timeToLive);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Post messages to Queue: {queueName}.";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Clears queue messages
        /// </summary>
        /// <param name="queueName">the queue name</param>
        /// <returns>The service response.</returns>

        public Response ClearMessagesFromQueue(string queueName)
        {
            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);

                // ClearMessages removes every message, including ones currently invisible after a
                // receive.
                return queueClient.ClearMessages();
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Clear messages from Queue: {queueName}.";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }
        /// <summary>
        /// Clears queue messages.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>        
        /// <returns>The service response.</returns>
        public async Task<Response> ClearMessagesFromQueueAsync(string queueName)
        {
            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);

                return await queueClient.ClearMessagesAsync();
            }
            catch (Exception ex)
            {
                var errorMessage = $"Failed to Clear messages async from Queue: {queueName}.";
                _log.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Hydrates properties for <paramref name="files"/> per <see cref="StorageFile.Path"/>:
        /// <see cref="StorageFile.MetaData"/>, <see cref="StorageFile.CreateDate"/>,
        /// <see cref="StorageFile.LastModifiedDate"/>, <see cref="StorageFile.LastWrittenOn"/> and <see cref="StorageFile.ChangedOn"/>.
        /// </summary>
        /// <param name="shareClient">The <see cref="ShareClient"/>.</param>
        /// <param name="files">List<see cref="StorageFile"/> where <c>Path</c> contains the relative path <b>within</b> the share.</param>
        /// <param name="degreeOfParallelism">Maximum number of parallel GetProperties.</param>
        private void HydrateInternal(ShareClient shareClient, IList<StorageFile> files, int degreeOfParallelism)
        {
            // Null or empty input returns at once, without creating any client.
            if (files == null || files.Count == 0) return;


            // Only files whose listing left a date at DateTimeOffset.MinValue get a per-file
            // GetProperties call. Files whose dates came from the listing traits are left
            // untouched.
            var files2Hydrate = files
                .Where(f =>
                    (f.LastModifiedDate == DateTimeOffset.MinValue) ||    // Hydration behövs
                    (f.CreateDate == DateTimeOffset.MinValue)             // Även CreateDate kan saknas
                )
                .ToList();

            // Optimering: Skippa hydration om ALL properties redan finns
            if (files2Hydrate.Count == 0)
            {
                _log.Debug($"Skipping hydration - properties already available for all {files.Count} files");
                return;
            }

            _log.Debug($"Hydrating {files2Hydrate.Count} of {files.Count} files that need additional properties");


            // Paths in files are relative to the share, so they are resolved from the root
            // directory.
            var root = shareClient.GetRootDirectoryClient();

            // Math.Max turns 0 and negative settings into 1. ParallelOptions rejects 0, and -1
            // would mean unbounded.
            var opts = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, degreeOfParallelism) };

            // Each StorageFile is written by exactly one iteration, so no locking is needed. A
            // failure is logged and leaves that file with its listing values.
            Parallel.ForEach(files2Hydrate, opts, f =>
            {
                try
                {
                    var fileClient = root.GetFileClient(f.Path);

                    var propsResp = fileClient.GetProperties();

                    if (propsResp != null)
                    {
                        var props = propsResp.Value;

                        // An empty dictionary replaces null so that callers can always enumerate
                        // MetaData.
                        f.MetaData = props.Metadata ?? new Dictionary<string, string>();

                        if (props.SmbProperties != null)
                        {

                            // LastModifiedDate is overwritten with the SMB last-write time, the
                            // same source the listing uses first.
                            f.LastModifiedDate = props.SmbProperties.FileLastWrittenOn;   // maps SMB 'Write' ➝ LastModifiedDate
                            f.CreateDate = props.SmbProperties.FileCreatedOn;              // CreateDate Local
                            f.LastWrittenOn = props.SmbProperties.FileLastWrittenOn;       // maps SMB 'Write' ➝ LastWrittenOn
                            f.ChangedOn = props.SmbProperties.FileChangedOn;               // maps SMB 'Change' ➝ ChangedOn
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error($"Hydrate failed: {f.Path}", ex);
                }
            });
        }

        /// <summary>
        /// Recursive enumeration starting from <b>startDir</b>.
        /// Paths are <b>relative</b> and normalized for the logical file path.
        /// NOTE: If HydrateAfterFilter is true, properties are fetched separately per file afterwards (extra requests).
        /// </summary>
        /// <param name="startDir">ShareDirectoryClient for the START folder REAL object (not a phantom string).</param>
        /// <param name="includeChildFolders">If true, include subfolders; otherwise top-only.</param>
        /// <param name="excludeFolderRegex">Regex for exclusions; relative path is tested. Example: -> <c>^(system|temp)(/|$)</c>.</param>
        /// <param name="pageSizeHint">How many FileShareFileItems/page you want from the service. Pageable will flow naturally over multiple pages</param>
        /// <param name="maxDepth">Maximum depth (0 = top). Set null for "no limit".</param>
        private List<StorageFile> ListInternal(
    ShareDirectoryClient startDir,
    bool includeChildFolders,
    Regex excludeFolderRegex,
    int pageSizeHint,
    int? maxDepth)
        {
            var results = new List<StorageFile>();

            try
            {
                // BFS med kö
                var queue = new Queue<(ShareDirectoryClient dir, string rel, int depth)>();
                // The start folder's own path becomes the relative base, so child paths include
                // it, e.g. "in/sub".
                queue.Enqueue((startDir, CleanPathFromClient(startDir), 0));

                while (queue.Count > 0)
                {
                    var (currentDir, relPath, depth) = queue.Dequeue();

                    // The dequeued folder is tested again, which also covers the start folder. An
                    // excluded start folder yields an empty result rather than an error.
                    if (ShouldExcludeFolder(relPath, excludeFolderRegex))
                        continue;

                    // The traits request timestamps, ETag and attributes in the listing itself.
                    // This is what usually lets hydration skip most files.
                    var gfaOpts = new ShareDirectoryGetFilesAndDirectoriesOptions
                    {
                        Traits = ShareFileTraits.Timestamps | ShareFileTraits.ETag | ShareFileTraits.Attributes,
                        IncludeExtendedInfo = true
                    };

                    // The page size hint only sizes each service page. All pages are still read,
                    // so the result holds every matching item.
                    foreach (var page in currentDir.GetFilesAndDirectories(gfaOpts).AsPages(default, pageSizeHint))
                    {
                        foreach (var item in page.Values)
                        {
                            if (item.IsDirectory)
                            {
                                if (!includeChildFolders)
                                    continue;

                                // Depth counts from the start folder at 0. With maxDepth 1, direct
                                // subfolders are listed but their children are not. With maxDepth
                                // 0, only files in the start folder are returned.
                                if (maxDepth.HasValue && depth + 1 > maxDepth.Value)
                                    continue;

                                var childRel = Join(relPath, item.Name);

                                // Ytterligare exklusion på barn
                                if (ShouldExcludeFolder(childRel, excludeFolderRegex))
                                    continue;


                                var childDir = currentDir.GetSubdirectoryClient(item.Name);  // REAL reference

                                queue.Enqueue((childDir, childRel, depth + 1));
                                // Directories are never added to results. Only files are returned.
                                continue;
                            }

                            // Filer
                            var fileClient = currentDir.GetFileClient(item.Name);
                            results.Add(new StorageFile
                            {
                                Name = item.Name,
                                Uri = fileClient.Uri,
                                ShareName = fileClient.ShareName,
                                Path = fileClient.Path,                      // kan vara empty → direkt fil i share-roten
                                // Fallback när LastWrittenOn saknas: LastModified, annars minimum value
                                LastModifiedDate = item.Properties?.LastWrittenOn ?? item.Properties?.LastModified ?? DateTimeOffset.MinValue,
                                CreateDate = item.Properties?.CreatedOn ?? DateTimeOffset.MinValue,
                                Length = item.FileSize ?? 0,
                                LastWrittenOn = item.Properties?.LastWrittenOn,
                                ChangedOn = item.Properties?.ChangedOn,
                                LastAccessedOn = item.Properties?.LastAccessedOn,
                                MetaData = new Dictionary<string, string>()  // hydreras separat om påslaget
                            });
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error($"Failed to list files. Share={startDir.ShareName}, Path={startDir.Path}", exception);
                // The error is logged with the start folder and rethrown with its original stack.
                throw;
            }

            return results;
        }

        /// <summary>
        /// Enkel filterpipeline: namn (regex) och storlek (min/max).
        /// </summary>
        private static List<StorageFile> FilterBasic(List<StorageFile> files, AzureAgentFileShareOptions s)
        {
            // A new empty list is returned, so callers never receive null or the input list.
            if (files == null || files.Count == 0)
                return new List<StorageFile>();

            var list = new List<StorageFile>(files.Count);

            // Namnfilter
            Regex nameRe = (s != null && s.FilterEnabled && !string.IsNullOrWhiteSpace(s.Filter))
                ? new Regex(s.Filter, RegexOptions.IgnoreCase)
                : null;


            foreach (var f in files)
            {
                // The pattern is tested against the file name only, not its folder path.
                if (nameRe != null && !nameRe.IsMatch(f.Name))
                    continue;

                // Storlek
                if (s != null && s.FilterSizeEnabled && SizeNotMatches(s.FilterSizeMin, s.FilterSizeMax, f.Length))
                    continue;

                list.Add(f);
            }

            return list;
        }

        private static bool ShouldExcludeFolder(string rel, Regex excludeFolderRegex)
        {
            if (excludeFolderRegex == null)
                return false;

            // match against the relative folder path, e.g. "system" or "system/logs"
            return !string.IsNullOrEmpty(rel) && excludeFolderRegex.IsMatch(rel);
        }

        /// <summary>
        /// Size criterion: true when size is below min or above max; max == 0 means no upper bound.
        /// </summary>
        public static bool SizeNotMatches(long min, long max, long size)
        {
            // Example: min 100 and max 0 reject only files under 100 bytes. Min 0 and max 500
            // reject files over 500 bytes. The bounds themselves match.
            if (size < min)
                return true;

            return max > 0 && size > max;
        }

        /// <summary>
        /// Resolves the start directory based on <paramref name="directoryPath"/>.
        /// If <c>directoryPath</c> is "/", returns the FileShares root.
        /// Otherwise ensures the target directory exists and returns its client.
        /// </summary>
        private ShareDirectoryClient GetStartDirectoryOrThrow(
            string shareName,
            ShareClient shareClient,
            string directoryPath = "/")
        {
            // Only an exact "/" selects the root. Any other value, including "" or "\\", is
            // normalized and resolved as a directory path.
            if (directoryPath == "/")
            {
                // FileShares root
                var rootClient = shareClient.GetRootDirectoryClient();
                if (!rootClient.Exists())
                    throw new Exception($"Root File Share '{shareName}' does not exist.");
                return rootClient;
            }

            // Subdirectory path (relative to root)
            var dirClient = shareClient.GetDirectoryClient(NormalizePath(directoryPath));
            if (!dirClient.Exists())
                throw new Exception($"Directory '{directoryPath}' in share '{shareName}' does not exist.");

            return dirClient;
        }

        private static string NormalizePath(string p)
        {
            if (string.IsNullOrWhiteSpace(p))
                return string.Empty;
            // Example: "\\reports\\2\\" becomes "reports/2". Blank input gives "", which callers
            // treat as the share root.
            return p.Replace('\\', '/').Trim('/');
        }

        private static string CleanPathFromClient(ShareDirectoryClient dir)
        {
            return NormalizePath(dir.Path);
        }

        private static string Join(string baseRel, string name)
        {
            // At the root, the child name alone is the relative path. Otherwise the two are joined
            // with one slash, e.g. "system" and "logs" give "system/logs".
            if (string.IsNullOrEmpty(baseRel))
                return NormalizePath(name);
            return $"{baseRel}/{NormalizePath(name)}";
        }

        private ShareClient GetShareClient(string shareName, ShareClientOptions shareClientOptions = null)
        {
            // The share name is lowercased because share names are lowercase in the service.
            // Mixed-case input still resolves.
            return shareClientOptions is not null ? new(this.connectionString, shareName.ToLower(), shareClientOptions) : new ShareClient(this.connectionString, shareName.ToLower());
        }

        /// <summary>
        /// Tries to get the root shares of the designated shares, if does not exist an Error is thrown
        /// </summary>
        /// <param name="shareName">The name of the shares</param>
        /// <param name="shareClient">The cloud shares client</param>
        private static ShareDirectoryClient TryGetRootDirectory(string shareName, ShareClient shareClient)
        {
            var rootClient = shareClient.GetRootDirectoryClient();

            if (!(rootClient.Exists()))
            {
                throw new Exception("Root File Shares: " + shareName + " does not exist.");
            }

            return rootClient;
        }

        private List<StorageFile> GetDirectoryFiles(string shareName, ShareDirectoryClient directory)
        {
            var List = new List<StorageFile>();


            if (directory.Exists())
            {
                foreach (ShareFileItem fileDirectoryItem in directory.GetFilesAndDirectories())
                {
                    if (!fileDirectoryItem.IsDirectory)
                    {
                        try
                        {
                            // A new file client is built per file with the unlowercased share
                            // name. Directory.Path joined with "/" gives the full path.
                            ShareFileClient cloudFile = new ShareFileClient(this.connectionString, shareName, directory.Path + "/" + fileDirectoryItem.Name);

                            var props = cloudFile.GetProperties();

                            DateTimeOffset? lastModifiedDate = DateTimeOffset.MinValue;
                            DateTimeOffset? createDateDate = DateTimeOffset.MinValue;
                            var metadata = new Dictionary<string, string>();

                            if (props != null)
                            {
                                lastModifiedDate = props.Value.LastModified;
                                if (props.Value.Metadata != null)
                                {
                                    metadata = props.Value.Metadata.ToDictionary(x => x.Key, x => x.Value);
                                }
                            }

                            // When props is null this line throws. The catch below turns that into
                            // a skipped file with a warning.
                            var smb = props.Value.SmbProperties;
                            if (smb != null)
                            {
                                lastModifiedDate = smb.FileLastWrittenOn;
                                createDateDate = smb.FileCreatedOn;
                            }
                            else
                            {
                                _log.Warn("SmbProperties is null");
                            }

                            List.Add(new StorageFile()
                            {
                                Name = fileDirectoryItem.Name,
                                Uri = cloudFile.Uri,
                                LastModifiedDate = lastModifiedDate.Value,
                                CreateDate = createDateDate ?? DateTimeOffset.MinValue,
                                MetaData = metadata,
                                ShareName = cloudFile.ShareName,
                                Path = cloudFile.Path,
                                Length = fileDirectoryItem.FileSize ?? 0
                            });
                            continue;
                        }
                        catch
                        {
                            _log.Warn($"Failed to get File properties from share: {shareName} File {fileDirectoryItem.Name}");
                            continue;
                        }

                    }
                    // Non-file items recurse depth-first with no depth limit or exclusion.
                    List.AddRange(GetDirectoryFiles(shareName, directory.GetSubdirectoryClient(fileDirectoryItem.Name)));
                }
            }
            else
            {
                // A missing directory throws, and that also ends the recursion of any caller.
                throw new Exception("FileShares: " + shareName + " does not exist.");
            }
            return List;
        }

        private BlobContainerClient TryGetBlobContainer(string blobContainerName)
        {
            // A new container client is built for every call. The existence check costs one
            // request each time.
            var containerClient = new BlobContainerClient(this.connectionString, blobContainerName);

            if (!(containerClient.Exists()))
            {
                throw new Exception("Blob Container: " + blobContainerName + " does not exist.");
            }

            return containerClient;
        }

        private List<StorageBlob> GetBlobsFromContainer(string containerUri, List<BlobItem> blobResults)
        {
            var List = new List<StorageBlob>();

            // Null or empty input returns an empty list, not null.
            if (blobResults == null || blobResults.Count() == 0)
            {
                return List;
            }

            foreach (var blob in blobResults)
            {
                // Zero and MinValue are used as defaults when the item carries no properties.
                long? length = 0L;
                DateTimeOffset? lastModifiedDateTime = DateTimeOffset.MinValue;
                DateTimeOffset? createDateTime = DateTimeOffset.MinValue;

                string type = "";

                if (blob.Properties != null)
                {
                    length = blob.Properties.ContentLength;
                    lastModifiedDateTime = blob.Properties.LastModified;
                    createDateTime = blob.Properties.CreatedOn;
                    type = blob.Properties.BlobType.ToString();
                }

                // This keeps the text after the last slash, so "logs/2/app.txt" becomes "app.txt"
                // and a name with no slash stays as it is. The non-capturing prefix makes the
                // named group number 1.
                string filename = Regex.Match(blob.Name, @"(?:.*\/)?(?<filename>.*)").Result("$1");
                List.Add(new StorageBlob()
                {
                    FullName = blob.Name,
                    Name = filename,
                    Uri = GetBlobUrl(containerUri, blob),
                    LastModifiedDate = lastModifiedDateTime.Value,
                    CreateDate = createDateTime.Value,
                    Type = type,
                    Length = length.Value
                });
            }
            return List;
        }

        private Uri GetBlobUrl(string containerUri, BlobItem blob)
        {
            // Url.Combine joins with exactly one slash between the container URI and the blob
            // name.
            return new Uri(Url.Combine(containerUri, blob.Name));
        }

        private QueueClient TryGetQueueClientWithMessageEncodingOption(string queueName, out int maxMessagesCountToPeekOrReceive, bool queueMessageEncoding = false)
        {
            // 32 is the most messages the queue service returns from one peek or receive call.
            // Every caller that takes this out value is bounded by it.
            maxMessagesCountToPeekOrReceive = 32;
            // None leaves message text unchanged. Base64 makes the client encode on send and
            // decode on read. The flag only affects this client instance.
            var queueClientOptions = new QueueClientOptions { MessageEncoding = QueueMessageEncoding.None };

            if (queueMessageEncoding)
            {
                queueClientOptions.MessageEncoding = QueueMessageEncoding.Base64;
            }

            // The exception message keeps the caller's spelling of the name, while the client uses
            // the lowercased name.
            var queueNameToLower = queueName.ToLower();

            var queueClient = new QueueClient(connectionString: connectionString, queueName: queueNameToLower, queueClientOptions);

            if (!queueClient.Exists())
            {
                throw new Exception($"Queue: {queueName} does not exist.");
            }

            return queueClient;
        }

        private Queue CreateLocalQueueFromQueueItem(bool queueMessageEncoding, QueueItem queueItem)
        {
            var queueClient = TryGetQueueClientWithMessageEncodingOption(queueItem.Name, out var maxMessagesCountToPeekOrReceive, queueMessageEncoding);

            var queueProperties = GetQueuePropertiesValue(queueClient);
            var approximateMessagesCount = 0;
            var metadata = new Dictionary<string, string>();

            if (queueProperties != null)
            {
                approximateMessagesCount = queueProperties.ApproximateMessagesCount;
                if (queueProperties.Metadata != null)
                {
                    metadata = queueProperties.Metadata.ToDictionary(x => x.Key, x => x.Value);
                }
            }

            var communityQueue = new Queue
            {
                Name = queueClient.Name,
                Length = approximateMessagesCount,
                EncodeMessage = queueMessageEncoding,
                Metadata = metadata,
                Uri = queueClient.Uri,
            };

            // This peeks one message to fill the first-message times. It costs an extra request
            // per queue whenever the count is above zero.
            SetFirstMessageInQueueDateTimeOffsetDetails(communityQueue, queueClient, queueProperties.ApproximateMessagesCount);

            return communityQueue;
        }

        private QueueClient TryGetQueueClient(string queueName, out int maxMessagesCountToPeekOrReceive, QueueClientOptions options = null)
        {
            // Same 32-message service limit as in TryGetQueueClientWithMessageEncodingOption.
            maxMessagesCountToPeekOrReceive = 32;

            QueueClient queueClient;

            if (options is null)
            {
                queueClient = new QueueClient(this.connectionString, queueName.ToLower());
            }
            else
            {
                queueClient = new QueueClient(this.connectionString, queueName.ToLower(), options);
            }


            if (!queueClient.Exists())
            {
                throw new Exception($"Queue: {queueName} does not exist.");
            }

            return queueClient;
        }

        private static QueueProperties GetQueuePropertiesValue(QueueClient queueClient)
        {
            var queueGetPropertiesResult = queueClient.GetProperties();
            return queueGetPropertiesResult.Value;
        }

        // NOTE: Meddelandet kan expirera mellan detta anrop och att du decodar payload → decodning kan kasta.
        private static void SetFirstMessageInQueueDateTimeOffsetDetails(Queue queue, QueueClient queueClient, int approximateMessagesCount)
        {
            // Skipping the peek on a zero count saves a request. The count is approximate, so the
            // peek can still return no message.
            if (approximateMessagesCount > 0)
            {
                var queueMessageResult = queueClient.PeekMessage();

                if (queueMessageResult != null)
                {
                    // An empty queue gives a null Value, which leaves both times null.
                    queue.FirstMessageInsertionTime = queueMessageResult.Value?.InsertedOn;
                    queue.FirstMessageExpirationTime = queueMessageResult.Value?.ExpiresOn;
                }
            }
        }

        private static List<Message> ConvertQueuePeekedMessagesToLocalMessages(List<PeekedMessage> queueMessages)
        {
            List<Message> queueMessageResultsToReturnToConsumer = new List<Message>();

            foreach (var queueMessagePeekResult in queueMessages)
            {
                try
                {
                    var messageLength = 0;
                    if (queueMessagePeekResult.Body != null)
                    {
                        // Length is the byte count of the body as stored, not the character count.
                        messageLength = queueMessagePeekResult.Body.ToArray().Length;
                    }

                    queueMessageResultsToReturnToConsumer.Add(new Message()
                    {
                        Id = queueMessagePeekResult.MessageId,
                        Length = messageLength,
                        FirstMessageExpirationTime = queueMessagePeekResult.ExpiresOn,
                        FirstMessageInsertionTime = queueMessagePeekResult.InsertedOn,

                    });
                }
                catch (Exception ex)
                {
                    // A message that fails to convert is logged and left out of the result.
                    _log.Error($"Failed to Peek message {queueMessagePeekResult.MessageId} from Queue.", ex);
                }
            }
            return queueMessageResultsToReturnToConsumer;
        }

        private List<ReceivedMessage> ConvertQueueReceivedMessagesToLocalReceivedMessages(List<QueueMessage> receivedMessages)
        {
            List<ReceivedMessage> receivedMessageResultsToReturnToConsumer = new List<ReceivedMessage>();

            foreach (var receivedMessageResult in receivedMessages)
            {
                try
                {
                    var messageLength = 0;
                    if (receivedMessageResult.Body != null)
                    {
                        messageLength = receivedMessageResult.Body.ToArray().Length;
                    }

                    receivedMessageResultsToReturnToConsumer.Add(new ReceivedMessage()
                    {
                        Id = receivedMessageResult.MessageId,
                        Length = messageLength,
                        FirstMessageExpirationTime = receivedMessageResult.ExpiresOn,
                        FirstMessageInsertionTime = receivedMessageResult.InsertedOn,
                        Body = receivedMessageResult.MessageText
                    });
                }
                catch (Exception ex)
                {
                    _log.Error($"Failed to Received message {receivedMessageResult.MessageId} from Queue.", ex);
                }
            }
            return receivedMessageResultsToReturnToConsumer;
        }
    }
}
