using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Models;
using Gallerel.Agent.Azure.Settings.Storage;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Shared helper for filtering storage blobs and files
/// </summary>
public static class StorageFilterHelper
{
    /// <summary>
    /// Filter a snapshot list of blobs according to the given settings
    /// </summary>
    /// <param name="blobs">The list of blobs from the service</param>
    /// <param name="settings">The filter settings</param>
    /// <returns>Filtered list of blobs</returns>
    public static List<StorageBlobInfo> FilterBlobsList(List<StorageBlobInfo> blobs, BlobContainerSettings settings)
    {
        var blobList = new List<StorageBlobInfo>();

        // A blob is kept only if it passes every check in order: non-empty size, excluded child
        // folders, nesting, name pattern, then size range.
        foreach (var blob in blobs)
        {
            // Filter blobs on zero bytes
            if (blob.Size == 0) continue;

            // Filter Exclude child folders
            if (settings.IncludeChildFolders && settings.ExcludeChildFolders != null && settings.ExcludeChildFolders.Count > 0 && !string.IsNullOrEmpty(blob.FullName))
            {
                bool found = false;

                foreach (var folder in settings.ExcludeChildFolders)
                {
                    // For an excluded folder, the text at the first case-sensitive match of the
                    // folder name as a whole folder segment of the path is compared
                    // case-insensitively with the folder name. When there is no match
                    // the whole FullName is compared, which excludes the blob only if it equals
                    // the folder name.
                    int length = ("/" + blob.FullName).IndexOf("/" + folder.Name.TrimEnd('/') + "/");

                    var check = length < 0 ? blob.FullName : blob.FullName.Substring(length, folder.Name.Length);

                    if (string.Equals(folder.Name, check, StringComparison.CurrentCultureIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                }

                if (found) continue;
            }

            // Filter child/nested files
            if (!settings.IncludeChildFolders && IsNestedChild(blob, settings.VirtualPath)) continue;

            // Filter pattern
            if (settings.FilterEnabled && !string.IsNullOrEmpty(settings.Filter))
            {
                try
                {
                    if (!System.Text.RegularExpressions.Regex.Match(blob.Name, settings.Filter).Success) continue;
                }
                catch (ArgumentException)
                {
                    // Invalid regex pattern, skip pattern filtering
                }
            }

            // Filter size
            if (settings.FilterSizeEnabled &&
                (blob.Size < settings.FilterSizeMin ||
                  (settings.FilterSizeMax > 0 && blob.Size > settings.FilterSizeMax))) continue;

            // Add to list
            blobList.Add(blob);
        }

        return blobList;
    }

    /// <summary>
    /// A blob counts as nested when its FullName differs from the virtual path plus "/" plus its
    /// name. A blob with an empty FullName never counts as nested. An empty virtual path, or "/",
    /// compares against the bare name.
    /// </summary>
    private static bool IsNestedChild(StorageBlobInfo blob, string virtualPath)
    {
        string path = virtualPath + "/" + blob.Name;

        if (string.IsNullOrEmpty(virtualPath) || virtualPath == "/")
        {
            path = blob.Name;
        }

        return !string.IsNullOrEmpty(blob.FullName) && !string.Equals(blob.FullName, path, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Filter a snapshot list of files according to the given settings
    /// </summary>
    /// <param name="files">The list of files from the service</param>
    /// <param name="settings">The filter settings</param>
    /// <returns>Filtered list of files</returns>
    public static List<StorageFileInfo> FilterFiles(List<StorageFileInfo> files, FileShareSettings settings)
    {
        var fileList = new List<StorageFileInfo>();

        // Unlike the blob filter, files are not dropped for zero size. The pattern match ignores
        // case, and an invalid pattern turns off pattern filtering instead of throwing.
        foreach (var file in files)
        {
            // Filter pattern
            if (settings.FilterEnabled && !string.IsNullOrEmpty(settings.Filter))
            {
                try
                {
                    if (!System.Text.RegularExpressions.Regex.IsMatch(file.Name, settings.Filter, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        continue;
                }
                catch (ArgumentException)
                {
                    // Invalid regex pattern, skip pattern filtering
                }
            }

            // Filter size
            if (settings.FilterSizeEnabled &&
                (file.Size < settings.FilterSizeMin ||
                  (settings.FilterSizeMax > 0 && file.Size > settings.FilterSizeMax)))
                continue;

            // Add to list
            fileList.Add(file);
        }

        return fileList;
    }
}
