/*
 * Lists files in an Azure file share as StorageFile records, optionally walking subfolders. Both
 * public entry points parse the connection string, resolve the share (name lowercased) and the
 * start directory, then hand off to a private walker. GetDirectoryFiles reads a directory in
 * continuation-token segments and recurses into each subfolder not excluded by name.
 * GetDirectoryFilesPagination lists the start directory itself, passes subfolders to
 * GetDirectoryFiles, then cuts the collected list to one page. A file is kept only if its name
 * matches the regex filter and its length passes the size bounds.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.File;
using Gallerel.Libraries.Azure.Models.Storage;

#endregion

namespace Gallerel.Agent.Azure.Managers
{
    public class AzureStorageManager : IAzureStorageManager
    {
        public List<StorageFile> GetFiles(string connectionString, string share, string path, string filter,
            List<string> excludeChildFolders, long minSize, long maxSize, bool includeChildFolders)
        {
            // Receives the walker's out count, which is not used; only the list is returned.
            var noItems = 0;

            var storageAccount = CloudStorageAccount.Parse(connectionString);
            var fileClient = storageAccount.CreateCloudFileClient();
            var fileShare = fileClient.GetShareReference(share.ToLower());

            var rootDirectory = fileShare.GetRootDirectoryReference();

            // Only a path of exactly "/" lists the share root; any other value, slashes included,
            // goes unchanged to GetDirectoryReference, while only its trimmed form becomes
            // currentDirectory.
            if (path == "/")
            {
                return GetDirectoryFiles(rootDirectory, filter, excludeChildFolders, out noItems, minSize, maxSize,
                    includeChildFolders, path.Trim('/'));
            }

            var childDirectory = rootDirectory.GetDirectoryReference(path);

            return GetDirectoryFiles(childDirectory, filter, excludeChildFolders, out noItems, minSize, maxSize,
                includeChildFolders, path.Trim('/'));
        }

        /// <summary>
        /// Recursive walker that returns null when the directory does not exist. Otherwise it
        /// returns the matching files of this directory and, when includeChildFolders is set, of
        /// every non-excluded subfolder at any depth. currentDirectory only grows to build each
        /// child's path string and is not stored in results, and numberOfItems and page are only
        /// passed on to children.
        /// </summary>
        private List<StorageFile> GetDirectoryFiles(CloudFileDirectory directory, string filter,
            List<string> excludeChildFolders, out int totalNumberOfItems, long minSize = 0, long maxSize = 0,
            bool includeChildFolders = true,
            string currentDirectory = "", bool pagination = false, int numberOfItems = -1, int page = 1)
        {
            totalNumberOfItems = 0;

            var foundDirectory = directory.ExistsAsync();
            foundDirectory.Wait();

            if (foundDirectory.Result)
            {
                var fileList = new List<StorageFile>();

                // Segments are requested until no continuation token remains, so every entry of
                // the directory is listed.
                var fileItems = new List<IListFileItem>();
                FileContinuationToken continuationToken = null;
                do
                {
                    var fileListingTask = directory.ListFilesAndDirectoriesSegmentedAsync(continuationToken);
                    fileListingTask.Wait();
                    fileItems.AddRange(fileListingTask.Result.Results);
                    continuationToken = fileListingTask.Result.ContinuationToken;
                } while (continuationToken != null);

                foreach (var file in fileItems)
                {
                    // Entries are told apart by exact runtime type; anything that is neither a
                    // CloudFile nor a CloudFileDirectory is skipped.
                    if (file.GetType() == typeof(CloudFile))
                    {
                        var fi = (CloudFile) file;
                        // The filter is an unanchored regex on the name, so "log" matches
                        // "catalog.txt"; a pattern such as \.csv$ is needed to match by extension.
                        // Names are tested first so non-matching files cost no attribute request.
                        if (string.IsNullOrEmpty(filter) || Regex.IsMatch(fi.Name, filter))
                        {
                            // Blocks while the file's properties are fetched, one request per name
                            // match, before the size test and LastModified read them.
                            fi.FetchAttributesAsync().Wait();
                            // Lower bound is exclusive and upper bound inclusive, with 0 meaning
                            // no upper limit: for minSize 10 and maxSize 100, lengths 10 and 101
                            // are dropped while 11 and 100 are kept; with the default minSize 0,
                            // empty files are dropped.
                            if (fi.Properties.Length > minSize && (maxSize == 0 || !(fi.Properties.Length > maxSize)))
                            {
                                var files = new StorageFile
                                {
                                    Name = fi.Name,
                                    Uri = fi.Uri,
                                    LastModifiedDate = fi.Properties.LastModified,
                                    Length = fi.Properties.Length
                                };

                                fileList.Add(files);
                            }
                        }
                    }
                    else if (file.GetType() == typeof(CloudFileDirectory) && includeChildFolders)
                    {
                        // Exclusion compares the folder's own name, case-sensitively, not its
                        // path, so a listed name is skipped at every depth together with
                        // everything below it.
                        if (excludeChildFolders != null && excludeChildFolders.Count > 0 &&
                            excludeChildFolders.Contains(((CloudFileDirectory) file).Name))
                        {
                            continue;
                        }

                        // Without pagination the child's out value replaces this call's count;
                        // with pagination each child's count is added to the running total. Both
                        // append the child's files in listing order.
                        if (!pagination)
                        {
                            fileList.AddRange(GetDirectoryFiles((CloudFileDirectory) file, filter, excludeChildFolders,
                                out totalNumberOfItems, minSize, maxSize,
                                includeChildFolders,
                                currentDirectory + "/" + ((CloudFileDirectory) file).Name));
                        }
                        else
                        {
                            var childTotalItems = 0;

                            fileList.AddRange(GetDirectoryFiles((CloudFileDirectory) file, filter, excludeChildFolders,
                                out childTotalItems, minSize, maxSize,
                                includeChildFolders,
                                currentDirectory + "/" + ((CloudFileDirectory) file).Name, true, numberOfItems, page));

                            totalNumberOfItems = totalNumberOfItems + childTotalItems;
                        }
                    }
                }

                return fileList;
            }

            return null;
        }

        /// <summary>
        /// Like GetFiles, but returns one page of the whole tree plus the number of matches before
        /// paging; it is declared on the class only, not on IAzureStorageManager. Exceptions from
        /// parsing or listing reach the caller unchanged.
        /// </summary>
        public List<StorageFile> GetFilesWithPagination(string connectionString, string share, string path,
            string filter,
            List<string> excludeChildFolders, out int totalNumberOfItems, int numberOfItems = -1, int page = 1,
            long minSize = 0, long maxSize = 0, bool includeChildFolders = true)
        {
            var files = new List<StorageFile>();

            try
            {
                var storageAccount = CloudStorageAccount.Parse(connectionString);
                var fileClient = storageAccount.CreateCloudFileClient();
                var fileShare = fileClient.GetShareReference(share.ToLower());

                var rootDirectory = fileShare.GetRootDirectoryReference();

                if (path == "/")
                {
                    files = GetDirectoryFilesPagination(rootDirectory, filter, excludeChildFolders,
                        out totalNumberOfItems, numberOfItems, page, minSize, maxSize,
                        includeChildFolders, path.Trim('/'));
                }
                else
                {
                    var childDirectory = rootDirectory.GetDirectoryReference(path);

                    files = GetDirectoryFilesPagination(childDirectory, filter, excludeChildFolders,
                        out totalNumberOfItems, numberOfItems, page, minSize, maxSize,
                        includeChildFolders, path.Trim('/'));
                }
            }
            catch
            {
                throw;
            }

            return files;
        }

        /// <summary>
        /// Lists only the start directory's own entries itself and leaves deeper levels to
        /// GetDirectoryFiles. Returns null when the directory does not exist.
        /// </summary>
        private List<StorageFile> GetDirectoryFilesPagination(CloudFileDirectory directory, string filter,
            List<string> excludeChildFolders, out int totalNumberOfItems, int numberOfItems = -1, int page = 1,
            long minSize = 0, long maxSize = 0,
            bool includeChildFolders = true,
            string currentDirectory = "")
        {
            totalNumberOfItems = 0;

            // Uses the synchronous Exists and listing calls, which follow continuation tokens,
            // as the segmented loop above does.
            if (directory.Exists())
            {
                var fileList = new List<StorageFile>();

                IEnumerable<IListFileItem> directoryList = directory.ListFilesAndDirectories();

                foreach (var file in directoryList)
                {
                    if (file.GetType() == typeof(CloudFile))
                    {
                        var fi = (CloudFile) file;
                        if (string.IsNullOrEmpty(filter) || Regex.IsMatch(fi.Name, filter))
                        {
                            fi.FetchAttributes();

                            // Same bounds as in GetDirectoryFiles: minSize exclusive, maxSize
                            // inclusive, 0 for no upper limit.
                            if (fi.Properties.Length > minSize && (maxSize == 0 || !(fi.Properties.Length > maxSize)))
                            {
                                var files = new StorageFile
                                {
                                    Name = fi.Name,
                                    Uri = fi.Uri,
                                    LastModifiedDate = fi.Properties.LastModified,
                                    Length = fi.Properties.Length
                                };

                                fileList.Add(files);
                            }
                        }
                    }
                    else if (includeChildFolders && file.GetType() == typeof(CloudFileDirectory))
                    {
                        if (excludeChildFolders != null && excludeChildFolders.Count > 0 &&
                            excludeChildFolders.Contains(((CloudFileDirectory) file).Name))
                        {
                            continue;
                        }

                        // Subfolders are read through GetDirectoryFiles; the out value it sets is
                        // overwritten below.
                        fileList.AddRange(GetDirectoryFiles((CloudFileDirectory) file, filter, excludeChildFolders,
                            out totalNumberOfItems, minSize, maxSize,
                            includeChildFolders,
                            currentDirectory + "/" + ((CloudFileDirectory) file).Name, true, numberOfItems,
                            page));
                    }
                }

                // Counted before paging, so the total covers all matches in the tree, not just the
                // returned page.
                totalNumberOfItems = fileList.Count();

                if (numberOfItems > -1)
                {
                    // Pages are 1-based: numberOfItems 20 and page 3 skip 40 and take items 41 to
                    // 60, and a page past the end gives an empty list. The default -1 returns
                    // everything.
                    fileList = fileList.Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();
                }

                return fileList;
            }

            return null;
        }
    }
}
