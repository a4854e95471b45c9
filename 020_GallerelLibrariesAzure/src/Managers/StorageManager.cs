/*
 * Wraps an Azure Storage account in two ways: it reads storage account resources through the base
 * resource manager, and it works on file shares, blob containers and queues through the stored
 * connection string. Every data-plane method builds a fresh SDK client from that connection
 * string, and most of them first check that the share root, container or queue exists, throwing
 * when it does not. Many public methods wrap any failure in an Exception that names the share,
 * container or queue and the path, with the original kept as the inner exception. The batch delete
 * methods instead collect per-item outcomes in a dictionary and skip items that throw. File
 * listing runs through ListFiles: resolve the start directory, walk it breadth-first, filter by
 * name and size, then optionally fetch missing timestamps in parallel; queue reads are capped at
 * 32 messages per call, and the pagination helpers count and slice in-memory lists.
 */
using Azure.Core;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Files.Shares;
using Azure.Storage.Files.Shares.Models;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;
using Flurl;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.Storage;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Message = Gallerel.Libraries.Azure.Models.Storage.Message;
using BlobContainerInfo = Gallerel.Libraries.Azure.Models.Storage.BlobContainerInfo;

namespace Gallerel.Libraries.Azure.Managers
{
    /// <summary>
    /// https://learn.microsoft.com/en-us/rest/api/storagerp/storage-accounts/list-by-subscription?tabs=HTTP
    /// </summary>
    public class StorageManager : _BaseResourceManager, IStorageManager
    {
        /// <summary>
        /// Connection string for every share, blob and queue client this class creates; the storage
        /// account queries go through the base class connection instead.
        /// </summary>
        private string connectionString;

        /// <summary>
        /// The subscription and API connection go to the base class, and its two remaining
        /// arguments are passed as null. The connection string is only stored here, so a malformed
        /// value surfaces only when the first storage client is built from it.
        /// </summary>
        public StorageManager(IAzureApiConnection azureConnectionManager,
                              string subscriptionId,
                              string connectionString) : base(azureConnectionManager, subscriptionId, null, null)
        {
            this.connectionString = connectionString;
        }


        /// <summary>
        /// Get all Storage Accounts for SubscriptionId
        /// </summary>
        /// <returns>List of StorageAccount</returns>
        public List<StorageAccount> GetAllStorageAccounts()
        {
            // Lists storage accounts across the whole subscription by handing a relative
            // management path and the ApiVersion value to the base GetList.
            return GetList<StorageAccount>($"subscriptions/{_subscriptionId}/providers/Microsoft.Storage/storageAccounts", ApiVersion.V_2019_06_01);
        }

        /// <summary>
        /// Get a List of Storage Accounts for SubscriptionId and Resource Group
        /// </summary>
        /// <param name="resourceGroupName"></param>
        /// <returns>List of StorageAccount</returns>
        public List<StorageAccount> GetAllStorageAccountsForResourceGroup(string resourceGroupName)
        {
            // Same query narrowed to one resource group; resourceGroupName is inserted into the
            // path exactly as given, with no escaping or validation.
            return GetList<StorageAccount>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Storage/storageAccounts", ApiVersion.V_2019_06_01);
        }

        /// <summary>
        /// Get a Storage Account for SubscriptionId and Resource Group and Account Name
        /// </summary>
        /// <param name="resourceGroupName"></param>
        /// <param name="accountName"></param>
        /// <returns>StorageAccount</returns>
        public StorageAccount GetStorageAccount(string resourceGroupName, string accountName)
        {
            // Fetches one account by resource group and account name through the base Get; both
            // values are placed into the path unchanged.
            return Get<StorageAccount>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Storage/storageAccounts/{accountName}", ApiVersion.V_2019_06_01);
        }




        /// <summary>
        /// Lista filer på ett Share (rot eller valfri mapp).
        /// </summary>
        /// <param name="shareName">FileShare-namn.</param>
        /// <param name="directoryPath">
        /// Startkatalog. Använd "/" eller lämna null/empty för rot.
        /// Sökvägen är relativ till rooten och använder ‘/’.
        /// </param>
        /// <param name="settings">
        /// Sökningsinställningar (rekursion, filter, max depth, paging, tidsgränser).
        /// </param>
        public List<StorageFile> ListFiles(string shareName, string directoryPath, AzureAgentFileShareOptions settings) {

            // Rejects null settings before any client is created, because every later step reads
            // retry, traversal and filter values from them.
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            // These retry settings apply only to the client used for this listing: exponential
            // backoff starting at 400 ms and capped at 8 seconds, with the retry count and the
            // per-try network timeout (in seconds) taken from settings.
            var clientOptions = new ShareClientOptions() {
                Retry = {
                MaxRetries = settings.RetryMaxRetries,
                Mode = RetryMode.Exponential,
                Delay = TimeSpan.FromMilliseconds(400),
                MaxDelay = TimeSpan.FromSeconds(8),
                NetworkTimeout = TimeSpan.FromSeconds(settings.TryTimeoutSeconds)
            }
            };

            // The share name is lowercased inside GetShareClient, so "Docs" and "docs" open the
            // same share.
            var shareClient = GetShareClient(shareName, clientOptions);
            // Throws before any traversal if the root or the requested directory is missing, so an
            // empty result always means the folder exists but nothing matched.
            var startDir = GetStartDirectoryOrThrow(shareName, shareClient, directoryPath);

            // The exclusion regex is built once and is case-insensitive; a null or whitespace
            // pattern disables exclusion. An invalid pattern makes the Regex constructor throw
            // ArgumentException here, before any traversal, and it is not wrapped.
            var results = ListInternal(
                startDir,
                settings.IncludeChildFolders,
                string.IsNullOrWhiteSpace(settings.ExcludeFolderPattern) ? null : new Regex(settings.ExcludeFolderPattern!, RegexOptions.IgnoreCase),
                settings.PageSizeHint,
                settings.MaxDepth
            );
            // Filtering runs on the full traversal result, so folder exclusion and depth limits
            // apply first and the name and size filters only see files that survived them.
            var filtered = FilterBasic(results, settings);

            // Hydration runs after filtering, so only surviving files can trigger a per-file
            // properties request; an empty filtered list skips it entirely.
            if (settings.HydrateAfterFilter && filtered.Count > 0)
                HydrateInternal(shareClient, filtered, settings.HydrationDegreeOfParallelism);

            // Files come back in traversal order: files of the start folder first, then those of
            // each deeper level, each folder in the order its listing pages arrived.
            return filtered;
        }

        /// <summary>
        /// Lists every matching file through ListFiles and then slices the list in memory; the out
        /// value always holds the count before slicing, so callers can compute the number of pages.
        /// </summary>
        public List<StorageFile> ListFilesWithPagination(AzureAgentFileShareOptions azureAgentFileShareOptions, string shareName, string directoryName, out int totalNumberOfItems, int numberOfItems = -1, int page = 1) {
            var listFiles = ListFiles(shareName, directoryName, azureAgentFileShareOptions);
            
            totalNumberOfItems = listFiles.Count();

            // The default of -1 returns the whole list. For example, numberOfItems 25 and page 2
            // skip 25 and take the next 25, which are items 26 to 50; numberOfItems 0 returns an
            // empty list while the total is still set.
            if(numberOfItems > -1){
                listFiles = listFiles.Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();
            }

            return listFiles;
        }


        /// <summary>
        /// Download a file from fileshare/subfolder with FileNameTemplate
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="shareName"></param>
        /// <param name="filePath"></param>
        public async Task DownloadFileAsync(Stream stream, string shareName, string filePath)
        {
            try
            {
                var shareClient = GetShareClient(shareName);
                // filePath is resolved from the share root and may include folders, for example
                // "in/a.txt"; the root existence check throws first if the share is missing.
                var client = TryGetRootDirectory(shareName, shareClient).GetFileClient(filePath);

                // Exists is a separate request made before the download, so a missing file raises
                // this message instead of a service error from DownloadAsync.
                if (!client.Exists())
                {
                    throw new Exception($"File: {filePath} does not exist within the shares: {shareName}");
                }

                var response = await client.DownloadAsync();
                // Disposing the download info closes its content stream once the copy has
                // finished.
                using var downloadInfo = response.Value;
                // Bytes are written into the caller's stream at its current position; the stream
                // is neither rewound nor closed here.
                await response.Value.Content.CopyToAsync(stream);
            }
            catch (Exception ex)
            {
                // Every failure, including the does-not-exist exception above, is rethrown as one
                // wrapper that carries the share and file path.
                throw new Exception($"Failed to get/download file from FileShare: {shareName} File: {filePath}", ex);
            }

        }

        /// <summary>
        /// Download a file from fileshare/subfolder with FileNameTemplate
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="shareName"></param>
        /// <param name="filePath"></param>
        [Obsolete("This DownloadFile( ) is Deprecated, please use GetDownloadFileInfo( ) instead.", false)]
        public void DownloadFile(Stream stream, string shareName, string filePath)
        {
            try
            {
                // The download info is disposed at the end of the using block, so its content must
                // be copied before the method returns.
                using var file = GetShareFileDownloadInfo(shareName, filePath);
                file.Content.CopyTo(stream);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Download file from FileShare: " + shareName + " File: " + filePath, ex);
            }
        }

        /// <summary>
        /// Returns FileDownloadInfo. See: GetDownloadFileContent( ). | https://learn.microsoft.com/en-us/dotnet/api/azure.storage.files.shares.models.sharefiledownloadinfo?view=azure-dotnet
        /// Download a file from fileshare/subfolder with FileNameTemplate
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="filePath"></param>
        public ShareFileDownloadInfo GetDownloadFileInfo(string shareName, string filePath)
        {
            try
            {
                // The returned info holds an open content stream that this method does not
                // dispose, so the caller owns it and must dispose it after reading.
                var result = GetShareFileDownloadInfo(shareName, filePath);

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get GetDownloadFileInfo. FileShare: " + shareName + " File: " + filePath, ex);
            }
        }

        /// <summary>
        /// Deletes a file from the fileshare and/or subfolder
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="listOfFileFullPath"></param>
        public Dictionary<string, bool> DeleteFiles(string shareName, List<string> listOfFileFullPath)
        {
            // Holds the path currently being processed so that a failure outside the per-item try
            // can name it in the outer message.
            var filepath = "";
            var result = new Dictionary<string, bool>();

            try
            {
                // One share client and one root directory lookup serve every path in the list; if
                // the share or its root is missing, the whole call throws before any deletion.
                var shareClient = GetShareClient(shareName);

                var rootDir = TryGetRootDirectory(shareName, shareClient);

                // Each path is handled on its own: a missing file is recorded as false, a deleted
                // one as true, and a path that throws is left out of the dictionary.
                foreach (var path in listOfFileFullPath)
                {
                    try
                    {
                        filepath = path;
                        var client = rootDir.GetFileClient(path);

                        _ = client.Exists();

                        // DeleteIfExists returns true only when the file existed and was removed;
                        // a missing file gives false without throwing.
                        var existsAndDeleted = client.DeleteIfExists();

                        // If the same path appears twice, the second DeleteIfExists returns false
                        // and Add then throws on the duplicate key, which the catch below
                        // swallows, so the first outcome for that path is the one kept.
                        result.Add(path, existsAndDeleted);
                    }
                    catch (Exception ex)
                    {

                        // Per-item failures are dropped without logging, so callers should treat a
                        // requested path that is absent from the dictionary as failed.
                        continue;
                    }

                }
                return result;
            }
            catch (Exception ex)
            {
                // Reached only for failures outside the loop, mainly client creation and the root
                // check; filepath names the last path attempted, or is empty if none was.
                throw new Exception("Failed to Delete File from FileShares: " + shareName + "  File fullpath: " + filepath, ex);
            }
        }

        /// <summary>
        /// Deletes a file from the fileshare and/or subfolder
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="listOfFileFullPath"></param>
        public async Task<Dictionary<string, bool>> DeleteFilesAsync(string shareName, List<string> listOfFileFullPath)
        {
            // Behaves like DeleteFiles with the same dictionary rules, except that each deletion
            // is awaited; client creation and the existence checks stay synchronous.
            var filepath = "";
            var result = new Dictionary<string, bool>();

            try
            {
                var shareClient = GetShareClient(shareName);

                var rootDir = TryGetRootDirectory(shareName, shareClient);

                foreach (var path in listOfFileFullPath)
                {
                    try
                    {
                        filepath = path;
                        var client = rootDir.GetFileClient(path);

                        _ = client.Exists();

                        // Awaited one at a time, so deletions run in list order and never overlap.
                        bool existsAndDeleted = await client.DeleteIfExistsAsync();

                        result.Add(path, existsAndDeleted);
                    }
                    catch (Exception subEx)
                    {

                        continue;
                    }

                }
                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("failed to delete file from fileshare: " + shareName + "  fullpath: " + filepath, ex);
            }
        }

        /// <summary>
        /// Gets Share Files download info.
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public ShareFileDownloadInfo GetShareFileDownloadInfo(string shareName, string filePath)
        {
            // Public and not wrapped, so callers receive the raw exception for a missing share, a
            // missing root or a missing file; three wrapping methods above call it.
            var shareClient = GetShareClient(shareName);
            // Makes one request for the root existence check and one for the file existence check
            // before the download itself.
            var client = TryGetRootDirectory(shareName, shareClient).GetFileClient(filePath);

            if (!client.Exists())
            {
                throw new Exception($"File: {filePath} does not exist within the File share: {shareName}");
            }

            var response = client.Download();
            // Returns the download info with its content stream still open; whoever calls this
            // must dispose it.
            return response.Value;
        }

        /// <summary>
        /// Get storage File Share info.
        /// </summary>
        /// <param name="shareName">Share name.</param>
        public FileShareInfo GetFileShareInfo(string shareName)
        {
            try
            {
                var shareClient = GetShareClient(shareName);
                // A single properties request supplies both the modification time and the quota; a
                // missing share fails here and is wrapped below.
                var properties = shareClient.GetProperties().Value;

                // A null LastModified becomes DateTimeOffset.MinValue and null metadata becomes an
                // empty dictionary, so callers never receive null for these fields.
                var storageFileShareInfo = new FileShareInfo
                {
                    Name = shareName,
                    LastModified = properties.LastModified ?? DateTimeOffset.MinValue,
                    QuotaInGB = properties.QuotaInGB,
                    Uri = shareClient.Uri,
                    Metadata = properties.Metadata ?? new Dictionary<string, string> { },
                };
                return storageFileShareInfo;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get File Share info: " + shareName, ex);
            }

        }

        /// <summary>
        /// This function calls the GetDownloadFileInfo then uses the Content and read to get the text.
        /// </summary>
        /// <param name="shareName">Share name.</param>
        /// <param name="filePath">File path.</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public string DownloadFileContent(string shareName, string filePath)
        {
            try
            {
                // Missing-file and missing-share cases throw inside GetShareFileDownloadInfo and
                // are wrapped by the catch below.
                var Sfdi = GetShareFileDownloadInfo(shareName, filePath);
                using StreamReader reader = new StreamReader(Sfdi.Content);
                // Reads the whole file into memory as one string, with StreamReader defaulting to
                // UTF-8 and detecting a byte order mark; disposing the reader also closes the
                // content stream.
                return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to download file content from FileShare: " + shareName + " File: " + filePath, ex);
            }
        }


        /// <summary>
        /// Lists the Blob Files in the container.
        /// </summary>
        /// <param name="blobContainerName">File name / search pattern.</param>
        /// <param name="prefix">Folder path to where the files are.</param>
        public List<StorageBlob> ListBlobs(string blobContainerName, string prefix = null)
        {
            // The container name is used exactly as given (it is not lowercased the way share and
            // queue names are), and a missing container throws here without being wrapped.
            var blobContainerClient = TryGetBlobContainer(blobContainerName);

            // Null, whitespace and "/" all become an empty prefix, which lists the whole container
            // including every virtual folder.
            if (string.IsNullOrWhiteSpace(prefix)) {
                prefix = "";
            } else if(prefix == "/") {
                prefix = "";
            }

            // Prefix is a plain starts-with match on the full blob name, so "docs" matches both
            // "docs/a.txt" and "docs2.txt"; the call walks every result page.
            var blobs = blobContainerClient.GetBlobs(new GetBlobsOptions { Prefix = prefix });

            // All matching blobs are materialized before conversion, so very large containers are
            // held in memory in full.
            return GetBlobsFromContainer(blobContainerClient.Uri.AbsoluteUri, blobs.ToList());
        }

        /// <summary>
        /// Uploads a blob to the container.
        /// </summary>
        /// <param name="path">The full local file path to the file.</param>
        /// <param name="blobContainerName">A valiue of the blob container.</param>
        public void UploadBlob(string path, string blobContainerName)
        {
            try
            {
                var blobContainerClient = TryGetBlobContainer(blobContainerName);
                // Only the file name becomes the blob name, so local folders are dropped:
                // "/data/in/a.csv" is stored as "a.csv" in the container root.
                var fileName = Path.GetFileName(path);
                var blobClient = blobContainerClient.GetBlobClient(fileName);

                // overwrite true replaces any existing blob with the same name without warning;
                // the blob client reads the local file from path.
                _ = blobClient.Upload(path, overwrite: true);
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to Put blob to BlobContainer: '{blobContainerName}', Path: '{path}'", ex);
            }
        }

        /// <summary>
        /// Uploads a blob to the container.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="blobContainerName">A valiue of the blob container.</param>
        /// <param name="path">The full local file path to the file.</param>
        public void UploadBlob(Stream stream, string blobContainerName, string path)
        {
            try
            {
                var blobContainerClient = TryGetBlobContainer(blobContainerName);
                // Here path is the blob name itself, so "in/a.csv" creates the blob under the
                // virtual folder "in".
                var blobClient = blobContainerClient.GetBlobClient(path);

                // The upload reads from the stream as supplied, and any existing blob at this name
                // is replaced.
                _ = blobClient.Upload(stream, overwrite: true);
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to Put blob to BlobContainer: '{blobContainerName}', Path: '{path}'", ex);
            }
        }

        /// <summary>
        /// Uploads a blob to the container.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="blobContainerName">A valiue of the blob container.</param>
        /// <param name="path">The full local file path to the file.</param>
        public void UploadBlob(string content, string blobContainerName, string path)
        {
            // With three string arguments, overload resolution picks this method, which treats the
            // first argument as the blob's text content rather than as a local file path.
            try
            {
                var blobContainerClient = TryGetBlobContainer(blobContainerName);
                var blobClient = blobContainerClient.GetBlobClient(path);
                // BinaryData.FromString encodes the text as UTF-8 bytes before the upload.
                var data = BinaryData.FromString(content);

                _ = blobClient.Upload(data, overwrite: true);
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to Put blob to BlobContainer: '{blobContainerName}', Path: '{path}'", ex);
            }
        }



        /// <summary>
        /// Get a list of Blobs from container with pagination
        /// </summary>
        /// <param name="blobContainerName"></param>
        /// <param name="prefix"></param>
        /// <param name="totalNumberOfItems"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public List<StorageBlob> ListBlobsWithPagination(string blobContainerName, string prefix, out int totalNumberOfItems, int numberOfItems = -1, int page = 1)
        {

            // Throws unwrapped when the container does not exist, just like ListBlobs.
            var blobContainerClient = TryGetBlobContainer(blobContainerName);

            // Virtual folder support
            if (string.IsNullOrWhiteSpace(prefix))
            {
                // Null, whitespace and "/" all mean the whole container, the same normalization
                // that ListBlobs applies.
                prefix = "";
            } else if(prefix == "/") {
                prefix = "";
            }


            // Every matching blob is fetched first so that the total reflects the whole prefix and
            // not just the requested page.
            var blobsTemp = blobContainerClient.GetBlobs(new GetBlobsOptions { Prefix = prefix }).ToList();

            // Set before slicing, so it counts all blobs under the prefix.
            totalNumberOfItems = blobsTemp.Count();

            // -1 returns everything. For example, numberOfItems 20 and page 3 skip 40 and take the
            // next 20, which are items 41 to 60.
            if (numberOfItems > -1 )
            {
                blobsTemp = blobsTemp.Skip((page - 1) * numberOfItems).Take(numberOfItems).ToList();
            }


            // Only the sliced items are converted to StorageBlob, so the conversion cost matches
            // the page size.
            return GetBlobsFromContainer(blobContainerClient.Uri.AbsoluteUri, blobsTemp);
        }

        /// <summary>
        /// Download blob and put in stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="blobContainerName"></param>
        /// <param name="path"></param>
        public void DownloadBlob(Stream stream, string blobContainerName, string path)
        {
            try
            {
                // path is the full blob name, including any virtual folders.
                var blobClient = TryGetBlobContainer(blobContainerName).GetBlobClient(path);

                // An explicit existence check gives a readable message; the not-found exception is
                // then wrapped by the catch below like any other failure.
                if (!blobClient.Exists()) {
                    throw new Exception("Blob: " + path + " does not exist within the Blob Container: " + blobContainerName);
                }

                // Writes the blob into the caller's stream at its current position without
                // rewinding or closing it.
                blobClient.DownloadTo(stream);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get/download blob from BlobContainer: " + blobContainerName + " Path: " + path, ex);
            }
        }

        /// <summary>
        /// Download blob and return string 
        /// </summary>
        /// <param name="blobContainerName"></param>
        /// <param name="path"></param>
        public string DownloadBlob(string blobContainerName, string path)
        {
            try
            {
                var blobClient = TryGetBlobContainer(blobContainerName).GetBlobClient(path);

                if (!blobClient.Exists()) {
                    throw new Exception("Blob: " + path + " does not exist within the Blob Container: " + blobContainerName);
                }

                // DownloadContent buffers the whole blob in memory, so this overload suits small
                // text blobs.
                var content = blobClient.DownloadContent();
                // BinaryData.ToString decodes the bytes as UTF-8.
                return content.Value.Content.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get/download blob from BlobContainer: " + blobContainerName + " Path: " + path, ex);
            }
        }

        /// <summary>
        /// Download blob async and put in stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="blobContainerName"></param>
        /// <param name="path"></param>
        public async Task DownloadBlobAsync(Stream stream, string blobContainerName, string path)
        {
            try
            {
                var blobClient = TryGetBlobContainer(blobContainerName).GetBlobClient(path);

                if (!blobClient.Exists())
                {
                    throw new Exception("Blob: " + path + " does not exist within the Blob Container: " + blobContainerName);
                }

                // Streams the blob into the caller's stream; the existence check before it remains
                // a synchronous request.
                _ = await blobClient.DownloadToAsync(stream);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get/download blob from BlobContainer: " + blobContainerName + " Path: " + path, ex);
            }
        }

        /// <summary>
        /// Delete blobs from blobcontainer using prefix path
        /// </summary>
        /// <param name="blobContainerName"></param>
        /// <param name="listOfPath"></param>
        public Dictionary<string, bool> DeleteBlobs(string blobContainerName, List<string> listOfPath)
        {
            // Holds the path currently being processed so that the outer catch can name it.
            var pathValue = "";
            var result = new Dictionary<string, bool>();
            try
            {
                var blobContainerClient = TryGetBlobContainer(blobContainerName);

                foreach (var path in listOfPath)
                {
                    pathValue = path;
                    try
                    {
                        // Paths are full blob names matched exactly; the prefix in the summary is
                        // not expanded here, so "docs/" deletes nothing under docs.
                        var existsAndDeleted = blobContainerClient.GetBlobClient(path).DeleteIfExists();

                        // A missing blob is turned into an exception that the per-item catch
                        // swallows, so missing paths are left out of the result instead of being
                        // recorded as false the way DeleteFiles records them.
                        if (!existsAndDeleted)
                        {
                            throw new Exception("Blob: " + path + " does not exist within the Blob Container: " + blobContainerName);
                        }
                        // As a result, every value in the returned dictionary is true; a repeated
                        // path fails its second delete and keeps its first entry.
                        result.Add(path, existsAndDeleted);
                    }
                    catch (Exception ex)
                    {
                        // Per-item failures are skipped silently, so callers should compare the
                        // returned keys with the requested list to find failures.
                        continue;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // Reached mainly when the container itself is missing.
                throw new Exception("Failed to delete blob from Blob Container: " + blobContainerName + " Path: " + pathValue, ex);
            }
        }

        /// <summary>
        /// Get blob container info
        /// </summary>
        /// <param name="blobContainerName"></param>
        public BlobContainerInfo GetBlobContainerInfo(string blobContainerName)
        {
            try
            {
                var blobContainerClient = TryGetBlobContainer(blobContainerName);
                // One properties request supplies the modification time, access level and
                // metadata.
                var properties = blobContainerClient.GetProperties().Value;

                // A null PublicAccess is reported as the string "None" and null metadata as an
                // empty dictionary.
                var localBlobContainerInfo = new BlobContainerInfo
                {
                    Name = blobContainerName,
                    LastModified = properties.LastModified,
                    PublicAccessLevel = properties.PublicAccess?.ToString() ?? "None",
                    Uri = blobContainerClient.Uri,
                    Metadata = properties.Metadata ?? new Dictionary<string, string> { },
                };

                return localBlobContainerInfo;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get Blob Container info: " + blobContainerName, ex);
            }
        }


        /// <summary>
        /// Gets all queues stored in the storage account
        /// </summary>
        public List<Queue> GetQueues(bool queueMessageEncoding = false)
        {
            var queues = new List<Queue>();

            try
            {
                // The service client is created per call, and the loop walks all queue pages; for
                // each queue, the conversion makes its own existence, properties and possibly peek
                // requests.
                foreach (var item in new QueueServiceClient(connectionString).GetQueues())
                {
                    try
                    {
                        // A queue whose conversion fails, for example one deleted during the
                        // listing, is skipped and left out of the result.
                        queues.Add(CreateLocalQueueFromQueueItem(queueMessageEncoding, item));
                    }
                    catch (Exception ex) { continue; }

                }
                return queues;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get queues.", ex);
            }
        }

        /// <summary>
        /// Gets all queues stored in the storage account async 
        /// </summary>
        public async Task<List<Queue>> GetQueuesAsync(bool queueMessageEncoding = false)
        {
            var queues = new List<Queue>();

            try
            {
                // Only the enumeration of queue pages is asynchronous; the per-queue conversion
                // below still makes synchronous requests.
                var queueItems = new QueueServiceClient(connectionString).GetQueuesAsync();

                // The enumerator is advanced manually, which is equivalent to await foreach over
                // the pageable.
                var queueItemsEnumerator = queueItems.GetAsyncEnumerator();

                while (await queueItemsEnumerator.MoveNextAsync())
                {
                    var queueItem = queueItemsEnumerator.Current;
                    try
                    {
                        // Same skip-on-failure rule as GetQueues.
                        queues.Add(CreateLocalQueueFromQueueItem(queueMessageEncoding, queueItem));
                    }
                    catch (Exception) { continue; }
                }

                return queues;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get Queues Async.", ex);
            }
        }

        /// <summary>
        ///  Gets a queue info based on queue name. Uses Base64 message encoding when queueMessageEncoding = true.
        /// </summary>
        public Queue GetQueue(string queueName, bool queueMessageEncoding = false)
        {
            try
            {
                // The queue name is lowercased inside the helper, but Name below keeps the
                // caller's spelling. The encoding flag only sets the client's message encoding
                // option.
                var queueClient = TryGetQueueClientWithMessageEncodingOption(queueName, out var _, queueMessageEncoding);

                // ApproximateMessagesCount is only an estimate, so Length may differ slightly from
                // the number of messages that are actually visible.
                var queueProperties = GetQueuePropertiesValue(queueClient);

                // Metadata is assigned straight from the properties response, whereas
                // CreateLocalQueueFromQueueItem copies it into a new dictionary.
                var queue = new Queue()
                {
                    Name = queueName,
                    Length = queueProperties.ApproximateMessagesCount,
                    EncodeMessage = queueMessageEncoding,
                    Metadata = queueProperties.Metadata,
                    Uri = queueClient.Uri
                };

                // Makes one more request, a single peek, only when the queue reports messages.
                SetFirstMessageInQueueDateTimeOffsetDetails(queue, queueClient, queueProperties.ApproximateMessagesCount);
                return queue;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get Queue: " + queueName, ex);
            }
        }

        /// <summary>
        /// Peek received messages from Queue.
        /// </summary>
        /// <returns>List of PeekedMessage.</returns>
        public List<Message> PeekQueueMessages(string queueName, int? messagesCountToPeek = null)
        {
            var messages = new List<Message>();

            try
            {
                // The helper returns 32 as the cap, the largest message count the queue service
                // allows in one peek or receive call.
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);

                var properties = GetQueuePropertiesValue(queueClient);

                // Skips the peek request when the queue reports no messages; because the count is
                // approximate, the peek can still return fewer messages than requested.
                if (properties.ApproximateMessagesCount > 0)
                {
                    // A requested count below 32 lowers the cap, and a larger one is ignored: 10
                    // peeks 10, and 50 peeks 32.
                    if (messagesCountToPeek is not null)
                    {
                        if (messagesCountToPeek < maxMessagesCountToPeekOrReceive)
                        {
                            maxMessagesCountToPeekOrReceive = messagesCountToPeek.Value;
                        }
                    }

                    // Peeking leaves the messages visible to other consumers and changes neither
                    // their state nor their dequeue count.
                    var responseValue = queueClient.PeekMessages(maxMessagesCountToPeekOrReceive).Value;

                    List<PeekedMessage> queueMessages = responseValue.ToList();

                    // Peeked messages are converted to lengths and timestamps only; the body text
                    // is not kept.
                    messages = ConvertQueuePeekedMessagesToLocalMessages(queueMessages);
                }
                return messages;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Peek Queue messages for " + queueName, ex);
            }
        }

        /// <summary>
        /// Receive messages from Queue.
        /// </summary>
        /// <returns>List of ReceivedMessage.</returns>
        public List<ReceivedMessage> ReceiveQueueMessages(string queueName, int? messagesCountToReceive = null)
        {
            var messages = new List<ReceivedMessage>();

            try
            {
                // Uses the same 32-message cap and the same count-lowering rule as
                // PeekQueueMessages.
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);

                var properties = GetQueuePropertiesValue(queueClient);

                if (properties.ApproximateMessagesCount > 0)
                {
                    if (messagesCountToReceive is not null)
                    {
                        if (messagesCountToReceive < maxMessagesCountToPeekOrReceive)
                        {
                            maxMessagesCountToPeekOrReceive = messagesCountToReceive.Value;
                        }
                    }

                    // Receiving hides these messages from other consumers for the default
                    // visibility timeout but does not delete them, so they reappear unless deleted
                    // with their pop receipt.
                    var responseValue = queueClient.ReceiveMessages(maxMessagesCountToPeekOrReceive).Value;

                    List<QueueMessage> queueMessages = responseValue.ToList();

                    // The conversion keeps the message text as Body; the pop receipt needed for
                    // deletion is not copied into the result.
                    messages = ConvertQueueReceivedMessagesToLocalReceivedMessages(queueMessages);
                }
                return messages;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Peek Queue messages for " + queueName, ex);
            }
        }

        /// <summary>
        /// Peek received messages from Queue with Pagination.
        /// </summary>
        /// <param name="queueName"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="totalNumberOfItems"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public List<Message> PeekQueueMessagesWithPagination(string queueName, out int totalNumberOfItems, int numberOfItems = -1, int page = 1)
        {
            var messages = new List<Message>();

            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);

                var properties = GetQueuePropertiesValue(queueClient);
                // The total is the approximate count of the whole queue, which can exceed the
                // number of messages this method can ever reach.
                totalNumberOfItems = properties.ApproximateMessagesCount;

                if (totalNumberOfItems > 0)
                {
                    // The peek size becomes the smaller of the total and 32, so at most the first
                    // 32 messages can be paged.
                    if (totalNumberOfItems < maxMessagesCountToPeekOrReceive)
                    {
                        maxMessagesCountToPeekOrReceive = totalNumberOfItems;
                    }

                    // Paging applies only when both values are positive; otherwise every peeked
                    // message is returned.
                    if (numberOfItems > 0 && page > 0) {
                        var responseValue = queueClient.PeekMessages(maxMessagesCountToPeekOrReceive).Value;
                        // Pages are cut from at most 32 peeked messages: with numberOfItems 10,
                        // page 4 skips 30 and returns 2 messages, and page 5 returns none.
                        var list = responseValue.ToList().Skip(numberOfItems * (page-1)).Take(numberOfItems).ToList();
                        messages = ConvertQueuePeekedMessagesToLocalMessages(list);
                    } else {
                        var responseValue = queueClient.PeekMessages(maxMessagesCountToPeekOrReceive).Value;
                        var queueMessages = responseValue.ToList();
                        messages = ConvertQueuePeekedMessagesToLocalMessages(queueMessages);
                    }


                }
                return messages;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Peek queue messages with Pagination for " + queueName, ex);
            }
        }

        /// <summary>
        /// Download Queue message to stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="queueName"></param>
        /// <param name="messageId"></param>
        /// <exception cref="Exception"></exception>
        public void DownloadQueueMessage(Stream stream, string queueName, string messageId)
        {
            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);
                // Only the first 32 visible messages are searched, and ids are matched with the
                // shared Strings.Compare helper; peeking leaves the message in place.
                var peekedMessage = queueClient.PeekMessages(maxMessagesCountToPeekOrReceive).Value.ToList().FirstOrDefault(msg => Gallerel.Libraries.Common.Generic.Strings.Compare(msg.MessageId, messageId));

                if (peekedMessage is null)
                {
                    throw new Exception("Failed to Download message from Queue: " + queueName + "  MessageId: " + messageId);
                }

                using MemoryStream ms = new MemoryStream(peekedMessage.Body.ToArray());
                // Copies the raw body bytes, exactly as the client decoded them, into the caller's
                // stream at its current position.
                ms.CopyTo(stream);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Download message from Queue: " + queueName + "  MessageId: " + messageId, ex);
            }
        }

        /// <summary>
        /// Get a SendReceipt meaning send a message to queue.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>
        /// <param name="message">The message to put in queue.</param>
        /// <param name="visibilityTimeout"></param>
        /// <param name="timeToLive"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public SendReceipt SendMessageToQueue(string queueName, string message, TimeSpan? visibilityTimeout = null, TimeSpan? timeToLive = null, QueueClientOptions? options = null)
        {
            try
            {
                // Options passed by the caller, such as message encoding, apply to this client;
                // null means SDK defaults.
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var _, options);
                // visibilityTimeout delays when the message can first be seen, and timeToLive
                // limits how long it stays; null for either uses the service defaults.
                var response = queueClient.SendMessage(message, visibilityTimeout, timeToLive);
                return response;
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to Post messages to Queue: {queueName}.", ex);
            }
        }

        /// <summary>
        /// Get a SendReceipt meaning that a message has been sent to queue async.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>
        /// <param name="message">The message to put in queue.</param>
        /// <param name="visibilityTimeout"></param>
        /// <param name="timeToLive"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        /// <exception cref="Exception"></exception>
        public async Task<SendReceipt> SendMessageToQueueAsync(string queueName, string message, TimeSpan? visibilityTimeout = null, TimeSpan? timeToLive = null, QueueClientOptions? options = null)
        {
            try
            {
                // Same client rules as SendMessageToQueue; only the send is awaited.
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var _, options);
                var response = await queueClient.SendMessageAsync(message, visibilityTimeout, timeToLive);
                return response;
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to Post messages to Queue: {queueName}.", ex);
            }
        }

        /// <summary>
        /// Delete a message from queue.
        /// This function uses ReceiveMessages that sets message unavailable for 1 second.
        /// So use it with caution when there are tons of queue messages.
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="queueName"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public Dictionary<string, bool> DeleteQueueMessage(string queueName, string messageId)
        {
            // Wraps the single id in a list, so the result follows DeleteQueueMessages rules: the
            // id maps to true, to false, or is absent if the delete threw.
            return DeleteQueueMessages(queueName, new List<string>() { messageId });
        }


        /// <summary>
        /// Delete a message from queue.
        /// This function uses ReceiveMessages that sets message unavailable for 1 second.
        /// So use it with caution when there are tons of queue messages.
        /// </summary>
        /// <param name="listOfMessagsIds"></param>
        /// <param name="queueName"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public Dictionary<string, bool> DeleteQueueMessages(string queueName, List<string> listOfMessagsIds)
        {
            var deletedResult = new Dictionary<string, bool>();
            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var maxMessagesCountToPeekOrReceive);
                // Receives at most 32 messages and hides them for only one second; ids outside
                // this batch cannot be found and are reported as false.
                var queueMessages = queueClient.ReceiveMessages(maxMessagesCountToPeekOrReceive, TimeSpan.FromSeconds(1)).Value;

                foreach (var messageId in listOfMessagsIds)
                {
                    try
                    {
                        // The lookup runs over the one received batch, so every id in the list is
                        // matched against the same 32 or fewer messages.
                        var queueMessage = queueMessages.FirstOrDefault(msg => Gallerel.Libraries.Common.Generic.Strings.Compare(msg.MessageId, messageId));

                        if (queueMessage is not null)
                        {
                            // Deletion needs the pop receipt from this receive; messages received
                            // but not deleted become visible again once the one second passes.
                            queueClient.DeleteMessage(queueMessage.MessageId, queueMessage.PopReceipt);
                            deletedResult.Add(messageId, true);
                        }
                        else
                        {
                            // False means the id was not among the received messages; the message
                            // may still exist further back in the queue.
                            deletedResult.Add(messageId, false);
                        }
                    }
                    catch (Exception subEx)
                    {
                        // A duplicate id fails its second delete or Add and is skipped, so its
                        // first outcome is the one kept.
                        continue;
                    }
                }
                return deletedResult;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to delete messages from Queue: " + queueName + ".", ex);
            }
        }

        /// <summary>
        /// Clears all the messages in the queue.
        /// The Clear Messages operation deletes all messages from the specified queue.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public global::Azure.Response ClearMessagesFromQueue(string queueName)
        {
            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var _);
                // Removes every message in the queue in one service operation and returns the raw
                // response for status inspection.
                var deleteResponse = queueClient.ClearMessages();

                return deleteResponse;

            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Clear messages from Queue: " + queueName + ".", ex);
            }
        }

        /// <summary>
        /// Clears async all the messages in the queue.
        /// The Clear Messages operation deletes all messages from the specified queue.
        /// </summary>
        /// <param name="queueName">Name of the queue.</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<global::Azure.Response> ClearMessagesFromQueueAsync(string queueName)
        {
            try
            {
                var queueClient = TryGetQueueClient(queueName.ToLower(), out var _);
                // Async version of ClearMessagesFromQueue with the same lowercasing and existence
                // check.
                var deleteResponse = await queueClient.ClearMessagesAsync();

                return deleteResponse;

            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Clear messages async from Queue: " + queueName + ".", ex);
            }
        }

        /// <summary>
        /// Fetches missing attributes (dates, metadata) only for files using a bounded degree of parallelism.
        /// </summary>
        private void HydrateInternal(
            ShareClient shareClient,
            IList<StorageFile> files,
            int degreeOfParallelism)
        {
            // Returns early on null or empty input so that no root client is created.
            if (files == null || files.Count == 0)
                return;

            // A file is a candidate when either date is still MinValue; a file whose listing gave
            // LastWrittenOn but no CreatedOn is still refetched.
            var candidates = files.Where(f => f.LastModifiedDate == DateTimeOffset.MinValue || f.CreateDate == DateTimeOffset.MinValue).ToList();

            if (candidates.Count == 0)
                return;

            var root = shareClient.GetRootDirectoryClient();
            // Zero or negative values are raised to 1, so hydration always runs, at worst
            // sequentially.
            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = Math.Max(1, degreeOfParallelism)
            };

            // Parallelism optimization to avoid Throttling.
            // We recommend that you avoid more than two outstanding requests per core. As the number of outstanding requests per core grows, the time to service each request increases.
            // https://learn.microsoft.com/en-us/azure/storage/common/scalability-targets-standard-account
            Parallel.ForEach(candidates, options, f =>
            {
                try
                {
                    // f.Path is relative to the share root, so resolving it from the root client
                    // reaches the same file.
                    var response = root.GetFileClient(f.Path).GetProperties();

                    if (response is not null)
                    {
                        var props = response.Value;
                        // Each iteration writes only to its own StorageFile, so no locking is
                        // needed; these are the same objects as those in the list ListFiles
                        // returns, so the updates show up there. Files skipped as non-candidates
                        // keep the empty metadata from the listing.
                        f.MetaData = props.Metadata ?? new Dictionary<string, string>();
                        // Without SMB properties, only metadata is updated and the dates stay
                        // MinValue.
                        var smb = props.SmbProperties;
                        if (smb is not null)
                        {
                            f.LastModifiedDate = smb.FileLastWrittenOn;
                            f.CreateDate = smb.FileCreatedOn;
                            f.LastWrittenOn = smb.FileLastWrittenOn;
                            f.ChangedOn = smb.FileChangedOn;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Hydration failure is non-fatal; keep default DateTimeOffset.MinValue.
                }
            });

        }

        // ---------- Internal helpers ----------

        /// <summary>
        /// Performs the filesystem traversal using a queue (breadth-first), enforcing agreed semantics.
        /// </summary>
        private List<StorageFile> ListInternal(
            ShareDirectoryClient startDir,
            bool includeChildFolders,
            Regex? excludeFolderRegex,
            int pageSizeHint,
            int? maxDepth)
        {
            var results = new List<StorageFile>();
            try
            {
                // Each entry carries the directory client, its path relative to the share root and
                // its depth, where the start folder has depth 0.
                var queue = new Queue<(ShareDirectoryClient dir, string rel, int depth)>();
                // The root directory gives an empty relative path, and a subfolder gives
                // "in/archive" without a leading slash.
                queue.Enqueue((startDir, CleanPathFromClient(startDir), 0));

                while (queue.Count > 0)
                {
                    // Dequeuing in insertion order makes the walk breadth-first, so every file at
                    // depth 1 is listed before any file at depth 2.
                    var (dir, rel, depth) = queue.Dequeue();

                    // Apply folder exclusion based on relative path (even for start dir).
                    if (ShouldExcludeFolder(rel, excludeFolderRegex))
                        continue;

                    // Requesting timestamps, ETag and attributes with extended info makes the
                    // listing return dates inline, which often leaves nothing for hydration to
                    // fetch.
                    var traits = ShareFileTraits.Timestamps | ShareFileTraits.ETag | ShareFileTraits.Attributes;

                    var options = new ShareDirectoryGetFilesAndDirectoriesOptions { Traits = traits, IncludeExtendedInfo = true };

                    // pageSizeHint sets how many items each listing page requests; every page is
                    // still read, so it changes the number of round trips, not the result.
                    foreach (global::Azure.Page<ShareFileItem> page in dir.GetFilesAndDirectories(options).AsPages(pageSizeHint: pageSizeHint))
                    {
                        foreach (ShareFileItem item in page.Values)
                        {
                            if (item.IsDirectory)
                            {
                                // With includeChildFolders false, subfolders are ignored and only
                                // files in the start folder are listed.
                                if (includeChildFolders)
                                {
                                    // Respect max depth if set.
                                    if (maxDepth is not null && depth + 1 > maxDepth.Value)
                                        continue;

                                    // For example, with maxDepth 1 a child of the start folder
                                    // gets depth 1 and is queued, and its own children would get
                                    // depth 2 and are skipped; maxDepth 0 lists the start folder
                                    // only.
                                    var childDir = dir.GetSubdirectoryClient(item.Name);
                                    // Joins onto the parent's relative path, so a child "old" of
                                    // "in/archive" becomes "in/archive/old".
                                    var childRel = Join(rel, item.Name);

                                    // Checking before enqueueing avoids creating entries for
                                    // excluded folders; because the whole subtree is never queued,
                                    // excluding "in/archive" also hides "in/archive/old". The
                                    // regex is unanchored, so the pattern "archive" also excludes
                                    // "myarchive".
                                    if (ShouldExcludeFolder(childRel, excludeFolderRegex))
                                        continue;

                                    // No visited set is needed here, since each folder is reached
                                    // only through its parent.
                                    queue.Enqueue((childDir, childRel, depth + 1));
                                }

                                // Directory items never become StorageFile entries, whether or not
                                // they are traversed.
                                continue;
                            }

                            // File item
                            var fileClient = dir.GetFileClient(item.Name);
                            // LastModifiedDate falls back from LastWrittenOn to LastModified and
                            // then to MinValue, and CreateDate to MinValue; those MinValue markers
                            // are what HydrateInternal looks for. Length is 0 when the listing
                            // gives no size.
                            var file = new StorageFile
                            {
                                Name = item.Name,
                                Uri = fileClient.Uri,
                                ShareName = fileClient.ShareName,
                                // We avoid exposing a separate Directory field; Path is relative to share root.
                                Path = fileClient.Path,
                                Length = item.FileSize ?? 0,
                                LastModifiedDate = item.Properties?.LastWrittenOn ?? item.Properties?.LastModified ?? DateTimeOffset.MinValue,
                                CreateDate = item.Properties?.CreatedOn ?? DateTimeOffset.MinValue,
                                LastWrittenOn = item.Properties?.LastWrittenOn,
                                ChangedOn = item.Properties?.ChangedOn,
                                LastAccessedOn = item.Properties?.LastAccessedOn,
                                MetaData = new Dictionary<string, string>()
                            };
                            // Files are added in the order the pages return them within each
                            // folder.
                            results.Add(file);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so listing errors reach ListFiles
                // callers unwrapped.
                throw;
            }

            return results;
        }

        /// <summary>
        /// Applies simple include filters (regex + size window) on the result set.
        /// This keeps network round trips minimal and avoids over-fetching.
        /// </summary>
        private static List<StorageFile> FilterBasic(List<StorageFile> files, AzureAgentFileShareOptions s)
        {
            // Returns a new empty list rather than the input, so callers always get a list they
            // can modify.
            if (files == null || files.Count == 0)
                return [];

            var output = new List<StorageFile>(files.Count);

            // The name filter applies only when FilterEnabled is set and the pattern is not blank;
            // it is case-insensitive and unanchored, so "csv" matches "data.csv" and "csvold.txt".
            var includeIgnoreCaseRegex = s is not null && s.FilterEnabled && !string.IsNullOrWhiteSpace(s.Filter) ? new Regex(s.Filter!, RegexOptions.IgnoreCase) : null;

            // A file must pass both the name filter and the size window; either check is skipped
            // when disabled or when s is null.
            foreach (var f in files)
            {
                // Name (or simple) filter must match.
                if (includeIgnoreCaseRegex is not null && !includeIgnoreCaseRegex.IsMatch(f.Name))
                    continue;

                // Size window.
                if (s is not null && s.FilterSizeEnabled && SizeNotMatches(s.FilterSizeMin, s.FilterSizeMax, f.Length))
                    continue;

                output.Add(f);
            }

            return output;
        }


        // ---------- Utilities ----------


        /// <summary>
        /// Applies an exclusion regex against the relative folder path (without leading '/').
        /// Returns true if the folder should be excluded.
        /// </summary>
        private static bool ShouldExcludeFolder(string rel, Regex? excludeFolderRegex)
        {
            // No regex means nothing is excluded.
            if (excludeFolderRegex is null)
                return false;

            if (string.IsNullOrEmpty(rel))
                return false; // Root is never excluded.

            // Matched against the full relative path, not just the folder name, so a pattern can
            // target a nested location such as "in/archive".
            return excludeFolderRegex.IsMatch(rel);
        }

        /// <summary>
        /// Returns true if the size is outside the [min, max] window.
        /// Treats max=0 as "no upper bound".
        /// </summary>
        public static bool SizeNotMatches(long min, long max, long size)
            => size < min || (max > 0 && size > max);

        /// <summary>
        /// Resolves the folder that ListFiles starts from, making one existence request and
        /// throwing a descriptive exception when the folder is missing.
        /// </summary>
        private ShareDirectoryClient GetStartDirectoryOrThrow(
            string shareName,
            ShareClient shareClient,
            string directoryPath = "/")
        {
            // Only the exact string "/" selects the root; ListFiles always passes its argument, so
            // the default value applies only to other callers.
            if (directoryPath == "/")
            {
                // Root
                var root = shareClient.GetRootDirectoryClient();
                if (!root.Exists())
                    throw new Exception($"Root File Share '{shareName}' does not exist.");
                return root;
            }
            else
            {
                // Subdirectory
                var dir = shareClient.GetDirectoryClient(NormalizePath(directoryPath));
                // Other inputs are normalized first, so "\in\archive\" looks up "in/archive"; null
                // or whitespace becomes an empty string before the lookup.
                if (!dir.Exists())
                    throw new Exception($"Directory '{directoryPath}' in share '{shareName}' does not exist.");
                return dir;
            }
        }

        /// <summary>
        /// Converts backslashes to forward slashes and trims slashes from both ends, so "/in/a/"
        /// becomes "in/a" and null or whitespace becomes an empty string.
        /// </summary>
        private static string NormalizePath(string p)
        {
            if (string.IsNullOrWhiteSpace(p))
                return string.Empty;
            // Normalize to forward slashes and trim leading/trailing '/'.
            return p.Replace('\\', '/').Trim('/');
        }

        /// <summary>
        /// Gives the relative path of a directory client in the same form NormalizePath produces,
        /// which is what ShouldExcludeFolder and Join expect.
        /// </summary>
        private static string CleanPathFromClient(ShareDirectoryClient dir)
        {
            // Path is already relative to the share. Normalize again for safety.
            return NormalizePath(dir.Path);
        }

        /// <summary>
        /// Join("", "a") gives "a" and Join("in", "a") gives "in/a", so relative paths never start
        /// with a slash.
        /// </summary>
        private static string Join(string baseRel, string name)
        {
            if (string.IsNullOrEmpty(baseRel))
                return NormalizePath(name);
            return baseRel + "/" + NormalizePath(name);
        }

        /// <summary>
        /// Instantiates Azurefile share.
        /// </summary>
        /// <param name="shareName">Azurefile name share.</param>
        /// <returns>instance of ShareClient. https://learn.microsoft.com/en-us/dotnet/api/azure.storage.files.shares.shareclient?view=azure-dotnet </returns>
        private ShareClient GetShareClient(string shareName, ShareClientOptions? shareClientOptions = null)
        {
            // The share name is lowercased and a new client is created on every call; options are
            // passed only when supplied, which ListFiles does to set its retry policy.
            return shareClientOptions is not null ? new ShareClient(connectionString, shareName.ToLower(), shareClientOptions) : new ShareClient(connectionString, shareName.ToLower());
        }

        /// <summary>
        /// Try get File Shares root directory.
        /// </summary>
        /// <param name="shareName">File Shares name.</param>
        /// <param name="shareClient">The instance of ShareClient.</param>
        /// <returns>ShareDirectoryClient. https://learn.microsoft.com/en-us/dotnet/api/azure.storage.files.shares.sharedirectoryclient?view=azure-dotnet#azure-storage-files-shares-sharedirectoryclient-exists(system-threading-cancellationtoken) </returns>
        private static ShareDirectoryClient TryGetRootDirectory(string shareName, ShareClient shareClient)
        {
            // Creating the root client makes no request; the existence check below does, and it
            // fails when the share itself is missing.
            var directory = shareClient.GetRootDirectoryClient();

            if (!directory.Exists())
            {
                throw new Exception("Root File Shares: " + shareName + " does not exist.");
            }

            return directory;
        }

        /// <summary>
        /// Gets File Shares directory files, it uses recursion if there are more folders under the directories.
        /// </summary>
        /// <param name="shareName">The name of Azurefile share.</param>
        /// <param name="directory">The directory client.</param>
        /// <returns>List of StorageFile.</returns>
        private List<StorageFile> GetDirectoryFiles(string shareName, ShareDirectoryClient directory)
        {
            // Recursive depth-first variant of the listing that makes one properties request per
            // file, unlike ListInternal, which reads dates from the listing itself.
            var storageFiles = new List<StorageFile>();

            if (directory.Exists())
            {
                foreach (var fileOrDirectory in directory.GetFilesAndDirectories())
                {
                    if (!fileOrDirectory.IsDirectory)
                    {
                        try
                        {
                            // The file client is built from the connection string and a path made
                            // of the directory path and the item name.
                            var fileClient = new ShareFileClient(connectionString, shareName, directory.Path + "/" + fileOrDirectory.Name);
                            var response = fileClient.GetProperties();
                            // Both dates start at MinValue so that a missing response leaves the
                            // same marker values the rest of the class uses.
                            DateTimeOffset? dateTimeLastModifiedDate = DateTimeOffset.MinValue, dateTimeFileCreated = DateTimeOffset.MinValue;
                            Dictionary<string, string> keyValuePairs = [];

                            if (response != null)
                            {
                                dateTimeLastModifiedDate = response.Value.LastModified;

                                if (response.Value.Metadata is not null)
                                    keyValuePairs = response.Value.Metadata.ToDictionary(x => x.Key, x => x.Value);
                            }

                            // SMB write and creation times replace the plain LastModified value
                            // whenever SMB properties are present.
                            if (response.Value.SmbProperties != null)
                            {
                                dateTimeLastModifiedDate = response.Value.SmbProperties.FileLastWrittenOn;
                                dateTimeFileCreated = response.Value.SmbProperties.FileCreatedOn;
                            }

                            storageFiles.Add(new StorageFile
                            {
                                Name = fileOrDirectory.Name,
                                Uri = fileClient.Uri,
                                LastModifiedDate = dateTimeLastModifiedDate.Value,
                                CreateDate = dateTimeFileCreated.HasValue ? dateTimeFileCreated.Value : DateTimeOffset.MinValue,
                                MetaData = keyValuePairs,
                                ShareName = fileClient.ShareName,
                                Path = fileClient.Path,
                                Length = fileOrDirectory.FileSize ?? 0
                            });
                            continue;
                        }
                        catch
                        {
                            // A file whose properties request or conversion fails is skipped, and
                            // the walk continues with the next item.
                            continue;
                        }
                    }
                    // Recurses into each subdirectory with no depth limit or exclusion, appending
                    // its files after those already collected.
                    storageFiles.AddRange(GetDirectoryFiles(shareName, directory.GetSubdirectoryClient(fileOrDirectory.Name)));
                }
            }
            else
            {
                throw new Exception("FileShares: " + shareName + " does not exist.");
            }
            return storageFiles;
        }

        /// <summary>
        /// Get azure blob container client.
        /// </summary>
        /// <param name="blobContainerName">BlobContainer name.</param>
        private BlobContainerClient TryGetBlobContainer(string blobContainerName)
        {
            // The container name is used as given, and a new client is created on every call.
            var blobContainerClient = new BlobContainerClient(connectionString, blobContainerName);

            // One request per call; callers see this message when the container is missing, often
            // wrapped in their own exception.
            if (!blobContainerClient.Exists())
            {
                throw new Exception("Blob Container: " + blobContainerName + " does not exist.");
            }

            return blobContainerClient;
        }

        /// <summary>
        /// Get blobs from Azure Blob container.
        /// </summary>
        /// <param name="containerUri">BlobContainer Uri.</param>
        /// <param name="blobResults">The blobs from a blob container.</param>
        /// <returns>List of StorageBlob.</returns>
        private List<StorageBlob> GetBlobsFromContainer(string containerUri, List<BlobItem> blobResults)
        {
            var result = new List<StorageBlob>();

            // Returns an empty list for null or empty input so callers never get null.
            if (blobResults is null || blobResults.Count() == 0)
                return result;

            foreach (var item in blobResults)
            {
                // Defaults of 0 length, MinValue dates and an empty type are used when a blob item
                // has no properties.
                var contentLength = new Nullable<Int64>(0);
                var lastModified = new Nullable<DateTimeOffset>(DateTimeOffset.MinValue);
                var createdOn = new Nullable<DateTimeOffset>(DateTimeOffset.MinValue);
                var type = "";

                if (item.Properties != null)
                {
                    contentLength = item.Properties.ContentLength;
                    lastModified = item.Properties.LastModified;
                    createdOn = item.Properties.CreatedOn;
                    type = item.Properties.BlobType.ToString();
                }

                // The greedy prefix consumes everything up to the last slash, and $1 is the
                // filename group, so "docs/reports/a.txt" gives "a.txt" and a name without slashes
                // is kept whole.
                var filename = Regex.Match(item.Name, @"(?:.*\/)?(?<filename>.*)").Result("$1"); // Get just the filename, without the folder path(s).


                // FullName keeps the virtual folder path while Name holds only the last segment.
                result.Add(new StorageBlob
                {
                    FullName = item.Name,
                    Name = filename,
                    Uri = GetBlobUrl(containerUri, item),
                    LastModifiedDate = lastModified.Value,
                    CreateDate = createdOn.Value,
                    Type = type,
                    Length = contentLength.Value,
                });
            }
            return result;
        }

        /// <summary>
        /// Get azure blob Url by combining the container uri and the blob name.
        /// </summary>
        /// <param name="containerUri">Azure blob container uri.</param>
        /// <param name="blob">The Blob object.</param>
        private Uri GetBlobUrl(string containerUri, BlobItem blob)
        {
            // Flurl's Url.Combine joins the container URI and the blob name with exactly one slash
            // between them, keeping the blob's folder segments.
            return new Uri(Url.Combine(containerUri, blob.Name));
        }

        /// <summary>
        /// Get QueueClient based on queue name. Uses Base64 message encoding when queueMessageEncoding = true.
        /// </summary>
        private QueueClient TryGetQueueClientWithMessageEncodingOption(string queueName, out int maxMessagesCountToPeekOrReceive, bool queueMessageEncoding = false)
        {
            // 32 is the largest number of messages the queue service returns in one peek or
            // receive call, and callers use it as their upper limit.
            maxMessagesCountToPeekOrReceive = 32;
            var queueClientOption = new QueueClientOptions
            {
                MessageEncoding = global::Azure.Storage.Queues.QueueMessageEncoding.None
            };

            // Base64 encoding is used only when requested; otherwise message bodies are sent and
            // read as they are.
            if (queueMessageEncoding)
            {
                queueClientOption.MessageEncoding = global::Azure.Storage.Queues.QueueMessageEncoding.Base64;
            }

            var newQueueName = queueName.ToLower();

            // The lowercased name is used for the service, while the error message below shows the
            // name as passed in.
            var queueClient = new QueueClient(connectionString, newQueueName, queueClientOption);

            // One request per call; a missing queue throws before any properties or messages are
            // read.
            if (!queueClient.Exists())
            {
                throw new Exception("Queue: " + queueName + " does not exist.");
            }

            return queueClient;
        }

        /// <summary>
        /// Create a local Queue. Uses Base64 message encoding when queueMessageEncoding = true.
        /// </summary>
        /// <exception cref="Exception"></exception>
        private Queue CreateLocalQueueFromQueueItem(bool queueMessageEncoding, QueueItem queueItem)
        {
            // Each queue item makes its own existence request, even though it came from the
            // service listing.
            var queueClient = TryGetQueueClientWithMessageEncodingOption(queueItem.Name, out var _, queueMessageEncoding);

            var queueProperties = GetQueuePropertiesValue(queueClient);

            int messagesCount = 0;
            var metadata = new Dictionary<string, string>();

            // Count and metadata fall back to 0 and an empty dictionary when properties are
            // missing.
            if (queueProperties is not null)
            {
                messagesCount = queueProperties.ApproximateMessagesCount;

                if (queueProperties.Metadata is not null)
                {
                    // Metadata is copied into a new dictionary, so the Queue object does not share
                    // the response's collection.
                    metadata = queueProperties.Metadata.ToDictionary(x => x.Key, x => x.Value);
                }
            }

            var queue = new Queue()
            {
                Name = queueClient.Name,
                Length = messagesCount,
                EncodeMessage = queueMessageEncoding,
                Metadata = metadata,
                Uri = queueClient.Uri
            };

            // Adds one peek request for non-empty queues to fill in the first message's insertion
            // and expiry times.
            SetFirstMessageInQueueDateTimeOffsetDetails(queue, queueClient, queueProperties.ApproximateMessagesCount);
            return queue;
        }

        /// <summary>
        /// Get a QueueClient based on queue name. 
        /// </summary>
        private QueueClient TryGetQueueClient(string queueName, out int maxMessagesCountToPeekOrReceive, QueueClientOptions? options = null)
        {
            // Returns the same 32-message cap as the encoding variant, so every peek and receive
            // path shares it.
            maxMessagesCountToPeekOrReceive = 32;

            QueueClient queueClient;
            if (options is null)
            {
                // Without options the SDK default client settings apply; callers already lowercase
                // the name, and it is lowercased again here.
                queueClient = new QueueClient(connectionString, queueName.ToLower());
            }
            else
            {
                queueClient = new QueueClient(connectionString, queueName.ToLower(), options);
            }

            if (!queueClient.Exists())
            {
                throw new Exception("Queue: " + queueName + " does not exist.");
            }

            return queueClient;
        }

        /// <summary>
        /// One properties request per call; callers read the approximate message count and the
        /// metadata from it.
        /// </summary>
        private static QueueProperties GetQueuePropertiesValue(QueueClient queueClient)
        {
            return queueClient.GetProperties().Value;
        }

        /// <summary>
        /// Set first message inserted and expiration datetimeoffset 
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="queueClient"></param>
        /// <param name="approximateMessagesCount"></param>
        private static void SetFirstMessageInQueueDateTimeOffsetDetails(Queue queue, QueueClient queueClient, int approximateMessagesCount)
        {
            // No request is made for a queue reported as empty, so both timestamps stay unset.
            if (approximateMessagesCount > 0)
            {
                // Peeks the single message at the front of the queue without changing its
                // visibility.
                var firstMessage = queueClient.PeekMessage();

                if (firstMessage is not null)
                {
                    queue.FirstMessageInsertionTime = firstMessage.Value?.InsertedOn;
                    queue.FirstMessageExpirationTime = firstMessage.Value?.ExpiresOn;
                }
            }
        }

        /// <summary>
        /// Keeps only the id, body length in bytes and timestamps of each message; a message that
        /// fails conversion is skipped, so the result can be shorter than the input.
        /// </summary>
        private static List<Message> ConvertQueuePeekedMessagesToLocalMessages(List<PeekedMessage> queueMessages)
        {
            var responseMessages = new List<Message>();

            foreach (var queueMessage in queueMessages)
            {
                try
                {
                    var localMessageLength = 0;
                    if (queueMessage.Body is not null)
                    {
                        // Length counts the bytes of the body as decoded by the client, not the
                        // characters of its text.
                        localMessageLength = queueMessage.Body.ToArray().Length;
                    }

                    responseMessages.Add(new Message()
                    {
                        Id = queueMessage.MessageId,
                        Length = localMessageLength,
                        FirstMessageExpirationTime = queueMessage.ExpiresOn,
                        FirstMessageInsertionTime = queueMessage.InsertedOn,
                    });

                }
                catch (Exception)
                {
                    continue;
                }
            }

            return responseMessages;
        }

        /// <summary>
        /// Like the peeked conversion, but it also keeps the message text as Body; failed messages
        /// are skipped the same way.
        /// </summary>
        private List<ReceivedMessage> ConvertQueueReceivedMessagesToLocalReceivedMessages(List<QueueMessage> receivedMessages)
        {
            var responseMessages = new List<ReceivedMessage>();

            foreach (var receivedMessage in receivedMessages)
            {
                try
                {
                    var localMessageLength = 0;
                    if (receivedMessage.Body is not null)
                    {
                        localMessageLength = receivedMessage.Body.ToArray().Length;
                    }

                    // Id and timestamps are copied, but the pop receipt is not, so these objects
                    // cannot be used to delete the messages later.
                    responseMessages.Add(new ReceivedMessage()
                    {
                        Id = receivedMessage.MessageId,
                        Length = localMessageLength,
                        FirstMessageExpirationTime = receivedMessage.ExpiresOn,
                        FirstMessageInsertionTime = receivedMessage.InsertedOn,
                        Body = receivedMessage.MessageText
                    });

                }
                catch (Exception)
                {
                    continue;
                }
            }

            return responseMessages;
        }
    }
}
