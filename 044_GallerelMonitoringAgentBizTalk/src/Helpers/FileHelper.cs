using System.ComponentModel.Design.Serialization;
using System.IO;
using Microsoft.BizTalk.ExplorerOM;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Helper for files.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Get a file name without extension.
        /// </summary>
        public static string GetFileNameWithoutExtension(this FileInfo @this)
        {
            // Only the last extension is removed, so "a.tar.gz" gives "a.tar". A null FileInfo
            // throws.
            return Path.GetFileNameWithoutExtension(@this.FullName);
        }
    }
}
