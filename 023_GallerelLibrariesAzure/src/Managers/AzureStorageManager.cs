using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.File;
using Gallerel.Libraries.Azure.Models;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Azure.Managers
{
    /// <summary>
    /// The interface IAzureStorageManager
    /// </summary>
    public interface IAzureStorageManager
    {
        /// <summary>
        /// Gets the files in the specified path, and optionally, it's child folders. 
        /// </summary>
        /// <param name="connectionString">The storage connection string.</param>
        /// <param name="share">The share name.</param>
        /// <param name="path">The path.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="excludeChildFolders">The exclude subfolders.</param>
        /// <param name="minSize">The minimum size in bytes.</param>
        /// <param name="maxSize">The maximum size in bytes.</param>
        /// <param name="includeChildFolders">if set to <c>true</c> [include child folders].</param>
        /// <returns>Returns a list of File</returns>
        List<File> GetFiles(string connectionString, string share, string path, string filter, List<string> excludeChildFolders, long minSize = 0, long maxSize = 0, bool includeChildFolders = true);
    }

    /// <summary>
    /// The Azure Storage manager class.
    /// </summary>
    /// <seealso cref="IAzureStorageManager" />
    public class AzureStorageManager : IAzureStorageManager
    {
        /// <summary>
        /// Gets the files in the specified path, and optionally, it's child folders. 
        /// </summary>
        /// <param name="connectionString">The storage connection string.</param>
        /// <param name="share">The share name.</param>
        /// <param name="path">The path.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="excludeChildFolders">The exclude child folders.</param>
        /// <param name="minSize">The minimum size in bytes.</param>
        /// <param name="maxSize">The maximum size in bytes.</param>
        /// <param name="includeChildFolders">if set to <c>true</c> [include child folders].</param>
        /// <returns>Returns a list of File</returns>
        public List<File> GetFiles(string connectionString, string share, string path, string filter, List<string> excludeChildFolders, long minSize = 0, long maxSize = 0, bool includeChildFolders = true)
        {
            // The share name is lower-cased before lookup, so callers may pass any case.
            var _CloudFileDirectory = CloudStorageAccount.Parse(connectionString).CreateCloudFileClient().GetShareReference(share.ToLower()).GetRootDirectoryReference();
            // Slashes are trimmed so the base path carries no leading or trailing slash;
            // subfolders are appended as "/name", e.g. "in/" then "in/archive".
            var returnFiles = GetDirectoryFiles(_CloudFileDirectory.GetDirectoryReference(path), filter, excludeChildFolders, minSize, maxSize, includeChildFolders, path.Trim(new[] { '/' }));
            return returnFiles;
        }

        /// <summary>
        /// Gets the Files and optionally, depending on the 'IncludeChildFolders' parameter, it's child folders.
        /// This method calls itself recursively.
        /// </summary>
        /// <param name="directory">The directory(folder) to list all files in.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="excludeChildFolders">The exclude child folders.</param>
        /// <param name="minSize">The minimum size in bytes.</param>
        /// <param name="maxSize">The maximum size in bytes.</param>
        /// <param name="includeChildFolders">if set to <c>true</c> then include child folders.</param>
        /// <param name="currentDirectory">The current directory.</param>
        /// <returns>Returns a list of File</returns>
        private List<File> GetDirectoryFiles(CloudFileDirectory directory, string filter, List<string> excludeChildFolders, long minSize = 0, long maxSize = 0, bool includeChildFolders = true, string currentDirectory = "")
        {
            // A missing directory gives an empty list rather than an error.
            var resultFiles = new List<File>();

            // Blocks on the async storage calls, so the method is fully synchronous.
            Task<bool> taskExists = directory.ExistsAsync();
            taskExists.Wait();
            if (taskExists.Result)
            {
                // A null token starts the listing; each segment's continuation token is
                // followed until none is returned, so items in every segment are listed.
                FileContinuationToken token = null;
                do
                {
                Task<FileResultSegment> taskListFilesAndDirectories = directory.ListFilesAndDirectoriesSegmentedAsync(token);
                taskListFilesAndDirectories.Wait();
                token = taskListFilesAndDirectories.Result.ContinuationToken;

                foreach (IListFileItem item in taskListFilesAndDirectories.Result.Results)
                {
                    // Exact type comparison; subclasses of CloudFile or CloudFileDirectory match
                    // neither branch.
                    var itemType = item.GetType();
                    if (itemType == typeof(CloudFile))
                    {
                        CloudFile fileItem = (CloudFile)item;
                        // Without a filter every file is size-checked, so each one costs a
                        // FetchAttributes call.
                        if (string.IsNullOrEmpty(filter)) //No filter
                        {
                            // Length is only filled in after attributes are fetched; without this
                            // it would read as unset.
                            fileItem.FetchAttributesAsync().Wait(); //To get file attributes, size etc.

                            // minSize is exclusive and maxSize inclusive, with 0 meaning no upper
                            // limit: with minSize 0 and maxSize 100, lengths 1 to 100 pass and
                            // empty files are dropped.
                            if (fileItem.Properties.Length > minSize && (maxSize == 0 || fileItem.Properties.Length <= maxSize)) //Reached minimum size and maybe maximum size as well
                            {
                                // FullPath holds the folder only, not the file name; CreateDate is
                                // never set.
                                File fileInfo = new File
                                {
                                    Name = fileItem.Name,
                                    FullPath = currentDirectory,
                                    LastModifiedDate = fileItem.Properties.LastModified
                                };
                                resultFiles.Add(fileInfo);
                            }
                        }
                        else
                        {
                            // filter is a regular expression, not a wildcard, and matches anywhere
                            // in the name unless anchored.
                            if (Regex.IsMatch(fileItem.Name, filter))
                            {
                                // Attributes are fetched only for matching names, saving a call
                                // per skipped file.
                                fileItem.FetchAttributesAsync().Wait(); //To get file attributes, size etc.

                                if (fileItem.Properties.Length > minSize && (maxSize == 0 || fileItem.Properties.Length <= maxSize)) //Reached minimum size and maybe maximum size as well
                                {
                                    File fileInfo = new File
                                    {
                                        Name = fileItem.Name,
                                        FullPath = currentDirectory,
                                        LastModifiedDate = fileItem.Properties.LastModified
                                    };
                                    resultFiles.Add(fileInfo);
                                }
                            }
                        }
                    }
                    else if (itemType == typeof(CloudFileDirectory) & includeChildFolders)
                    {
                        // Exclusion compares the folder's own name, case-sensitive, at any depth,
                        // not a path.
                        if (excludeChildFolders == null || excludeChildFolders.Count == 0 || !excludeChildFolders.Contains(((CloudFileDirectory)item).Name))
                        {
                            // Recurses with the same filter and limits; the child path is built as
                            // current + "/" + name.
                            resultFiles.AddRange(GetDirectoryFiles((CloudFileDirectory)item, filter, excludeChildFolders, minSize, maxSize, includeChildFolders, currentDirectory + "/" + ((CloudFileDirectory)item).Name));
                        }
                    }
                }
                } while (token != null);
            }

            return resultFiles;
        }
    }
}
