/*
 * Declares the file-listing contract; the implementation treats maxSize 0 as no upper limit and
 * includes subfolders by default.
 */
#region using

using System.Collections.Generic;
using Gallerel.Libraries.Azure.Models.Storage;

#endregion

namespace Gallerel.Agent.Azure.Managers
{
    public interface IAzureStorageManager
    {
        List<StorageFile> GetFiles(string connectionString, string share, string path, string filter,
            List<string> excludeChildFolders, long minSize = 0, long maxSize = 0, bool includeChildFolders = true);
    }
}
