/*
 * Describes one file share's settings for JSON, with the same fields as BlobContainer except that
 * Folder replaces VirtualPath and there are no child folder options. The file list is kept out of
 * JSON.
 */
using IM.Libraries.Azure.Utils.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models
{
    public class FileShare
    {
        public FileShare()
        {
            // files starts empty, so a new share has a usable list before anything is added.
            this.files = new List<File>();
        }

        public bool Enabled { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string Folder { get; set; }
        public string Description { get; set; }
        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }
        public string Filter { get; set; }
        public bool FilterSizeEnabled { get; set; }
        public long FilterSizeMax { get; set; }
        public long FilterSizeMin { get; set; }

        /// <summary>
        /// Skipped by Json.NET, so files is never written out and is never filled from settings.
        /// </summary>
        [JsonIgnore]
        public List<File> files { get; set; }
    }
}
