using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Azure.Models.Storage;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.Azure.Helpers
{
    /// <summary>
    /// Applies the folder, name pattern and size rules from the settings to blob and file listings;
    /// an item is kept only if it passes every rule.
    /// </summary>
    public static class FilterHelper
    {
        /// <summary>
        /// Filters the blobs.
        /// </summary>
        /// <param name="blobs">The blobs.</param>
        /// <param name="blobContainerSettings">The blob container settings.</param>
        /// <returns></returns>
        internal static List<StorageBlob> FilterBlobsList(List<StorageBlob> blobs, BlobContainerSettings blobContainerSettings)
        {
            var filteredBlobs = new List<StorageBlob>();
            foreach (var blob in blobs)
            {
                // Zero-length blobs are always dropped, before any other rule; files get no such
                // check.
                if (blob.Length == 0) continue;

                if (blobContainerSettings.IncludeChildFolders && blobContainerSettings.ExcludeChildFolders != null && blobContainerSettings.ExcludeChildFolders.Count() > 0 && !string.IsNullOrEmpty(blob.FullName))
                {
                    var isMatch = false;
                    foreach (var childFolder in blobContainerSettings.ExcludeChildFolders)
                    {
                        // FullName "Base-path/folder/subfolder/filename.ext"
                        // childFolder "folder/subfolder/"
                        var index = ("/" + blob.FullName).IndexOf("/" + childFolder.Name.TrimEnd('/') + "/");
                        // Takes the text at the first occurrence so the case-insensitive-or-not
                        // comparison via Strings.Compare decides the match; e.g. FullName
                        // "base/folder/sub/a.txt" with "folder/sub/" gives index 5 and slice
                        // "folder/sub/", which matches and excludes the blob.
                        var name = index < 0 ? blob.FullName : blob.FullName.Substring(index, childFolder.Name.Length);

                        if (Strings.Compare(childFolder.Name, name))
                        {
                            isMatch = true;
                            break;
                        }
                    }

                    if (isMatch)
                        continue;
                }

                // With child folders off, only blobs sitting directly under the virtual path are
                // kept.
                if (blobContainerSettings.IncludeChildFolders == false && IsNestedChild(blob, blobContainerSettings.VirtualPath)) continue;

                // The pattern is matched against the short Name, not the full path.
                if (!string.IsNullOrEmpty(blobContainerSettings.Filter))
                    if (!IsRegExMatches(blobContainerSettings.Filter, blob.Name)) continue;

                if (blobContainerSettings.FilterSizeEnabled)
                    if (SizeNotMatches(blobContainerSettings.FilterSizeMin, blobContainerSettings.FilterSizeMax, blob.Length)) continue;

                filteredBlobs.Add(blob);
            }

            return filteredBlobs;
        }
        /// <summary>
        /// Filters the files.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="fileShareSettings">The FileShare Settings.</param>
        /// <returns></returns>
        internal static List<StorageFile> FilterFiles(List<StorageFile> files, FileShareSettings fileShareSettings)
        {
            var filteredFiles = new List<StorageFile>();
            foreach (var fileShare in files)
            {
                // Files are filtered by name pattern and size only; folder rules do not apply to
                // them.
                if (!string.IsNullOrEmpty(fileShareSettings.Filter))
                    if (!IsRegExMatches(fileShareSettings.Filter, fileShare.Name)) continue;

                if (fileShareSettings.FilterSizeEnabled)
                    if (SizeNotMatches(fileShareSettings.FilterSizeMin, fileShareSettings.FilterSizeMax, fileShare.Length)) continue;

                filteredFiles.Add(fileShare);
            }

            return filteredFiles;
        }

        /// <summary>
        /// Determines whether [is reg ex matches] [the specified filter].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   <c>true</c> if [is reg ex matches] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsRegExMatches(string filter, string name)
        {
            // The filter is a regular expression, not a wildcard, and matches anywhere in the name
            // unless anchored; an invalid pattern throws.
            var match = Regex.Match(name, filter);
            return match.Success;
        }

        /// <summary>
        /// Determines whether [is size not matches] [the specified filter size minimum].
        /// </summary>
        /// <param name="filterSizeMin">The filter size minimum.</param>
        /// <param name="filterSizeMax">The filter size maximum.</param>
        /// <param name="resource">The resource size.</param>
        /// <returns>
        ///   <c>true</c> if [is size not matches] [the specified filter size minimum]; otherwise, <c>false</c>.
        /// </returns>
        private static bool SizeNotMatches(long filterSizeMin, long filterSizeMax, long resource)
        {
            // The minimum is inclusive and always applied; a maximum of zero or less means no
            // upper bound. Example: min 10, max 0 rejects 9 and keeps 1,000,000.
            return resource < filterSizeMin || (filterSizeMax > 0 && resource > filterSizeMax);
        }

        /// <summary>
        /// Determines whether the blob is a nested child of the virtual path.
        /// </summary>
        /// <param name="blob">The blob.</param>
        /// <param name="virtualPath">The virtual path.</param>
        /// <returns></returns>
        private static bool IsNestedChild(StorageBlob blob, string virtualPath)
        {
            // Example: virtual path "logs" and name "a.txt" give "logs/a.txt"; a full name of
            // "logs/x/a.txt" differs, so the blob counts as nested.
            var prefix = virtualPath + "/" + blob.Name;
            // An empty or "/" virtual path means the container root, where a direct child's full
            // name equals its name.
            if (string.IsNullOrEmpty(virtualPath) || Strings.Compare(virtualPath, @"/")) prefix = blob.Name;
            // A blob without a full name is never treated as nested.
            return !string.IsNullOrEmpty(blob.FullName) && !Strings.Compare(blob.FullName, prefix);
        }
    }
}
