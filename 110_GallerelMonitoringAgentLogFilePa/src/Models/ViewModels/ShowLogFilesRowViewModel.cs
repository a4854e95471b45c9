/*
 * Row for one listed log file. The full path is exposed URL-encoded for links and escaped by
 * JsonSafe for embedding in script or markup.
 */
using System;

namespace Gallerel.MonitoringAgent.LogFileParser.Models.ViewModels
{
    public class ShowLogFilesRowViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public string FullPath { get; set; }

        public string FullPathEncoded { get { return System.Web.HttpUtility.UrlEncode(this.FullPath); } }
        public string FullPathJsonFriendly { get { return JsonSafe(FullPath); } }

        public string Size { get; set; }
    
        /// <summary>
        /// Backslashes are doubled first, so the backslashes added for quotes are not doubled
        /// again. Line breaks become spaces, and double quotes and angle brackets become HTML
        /// entities. A null path throws here.
        /// </summary>
        static string JsonSafe(string text)
        {
            return text.Replace("\\", "\\\\")
            .Replace("\r\n", " ")
            .Replace("\r", " ")
            .Replace("\n", " ")
            .Replace("'", "\\'")
            .Replace("\"", "&quot;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;");
        }
    }
}
