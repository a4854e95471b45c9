using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Helpers;

/// <summary>
/// Helper class for recursive FTP file listing.
/// </summary>
public static class FtpFileListingHelper
{
    /// <summary>
    /// Recursively get all files from FTP folder. Includes the whole tree structure instead of just the top folder.
    /// </summary>
    /// <param name="client">FTP client with a connection.</param>
    /// <param name="locationsService">Locations service.</param>
    /// <param name="location">Location.</param>
    /// <param name="path">FTP path</param>
    /// <param name="depth">Depth of folders</param>
    /// <param name="cancellationToken">Enables cooperative cancellation between pipeline stages.</param>
    /// <returns>A list of files.</returns>
    public static async Task<List<FtpFileItem>> GetFilesRecursiveAsync(IFtpClient client, ILocationsService locationsService, FtpLocationConfiguration location, string path, int depth, CancellationToken cancellationToken)
    {
        // Ten levels is the hard stop: depth 10 and deeper returns nothing, so cyclic or very deep
        // trees cannot recurse without end.
        if (depth >= 10)
        {
            // Arbitrary hardcoded 10 levels.
            return [];
        }

        // The trailing slash keeps the folder-inclusion check and the listing call on one path
        // form.
        if (!path.EndsWith('/'))
        {
            path += "/";
        }

        var files = new List<FtpFileItem>();

        // Performance optimization: Get listing once, reuse it
        var listing = await client.GetListingAsync(path, false, cancellationToken).ConfigureAwait(false);

        // Performance optimization: Compute IsChildFolderIncluded once per directory
        var isChildIncluded = locationsService.IsChildFolderIncluded(location, path);

        foreach (var item in listing)
        {
            // Files in a folder that is not included are skipped, but that folder's subfolders are
            // still descended.
            if (item.Type == FtpFileItemType.File)
            {
                // Only include files if we're in an included child folder
                if (!isChildIncluded || FilterHelper.IgnoreFile(location, item.Name, item.Size))
                {
                    continue;
                }

                // Timestamps not already UTC are relabelled as UTC without shifting the clock
                // value, so 10:00 Local stays 10:00.
                files.Add(new FtpFileItem() { Name = item.Name, FullName = item.FullName, Size = item.Size, Type = item.Type, Modified = item.Modified.Kind == DateTimeKind.Utc ? item.Modified : DateTime.SpecifyKind(item.Modified, DateTimeKind.Utc) });
                continue;
            }

            // Anything that is neither a file nor a directory is skipped, as are excluded folders
            // and all subfolders when child folders are off.
            if (item.Type != FtpFileItemType.Directory || !location.IncludeChildFolders || locationsService.IsChildFolderExcluded(location, item.FullName))
            {
                continue;
            }

            var childFolder = await GetFilesRecursiveAsync(client, locationsService, location, item.FullName, depth + 1, cancellationToken).ConfigureAwait(false);
            files.AddRange(childFolder);
        }

        return files;
    }
}
