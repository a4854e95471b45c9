using System;
using System.Web;

namespace Gallerel.MonitoringAgent.LogFileEvents.Models.ViewModels
{
    /// <summary>
    /// FullPathEncoded is URL-encoded from FullPath on every read, so it always follows the current
    /// FullPath. A null FullPath gives null.
    /// </summary>
    public class ShowLogFilesRowViewModel
    {
        /// <summary>
        /// Name of the requested file
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Full path to the requested file
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// Full path to the requested file, encoded
        /// </summary>
        public string FullPathEncoded => HttpUtility.UrlEncode(this.FullPath);

        /// <summary>
        /// Time is display text, and DateTime holds a typed value next to it.
        /// </summary>
        public string Time { get; set; }
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Size in kilobytes
        /// </summary>
        public string Size { get; set; }
    }
}
