/*
 * Holds the settings for one blob container, which Json.NET reads and writes, and keeps a list of
 * blob results that stays out of JSON. Only Blobs is excluded; every other property, including
 * both size limits and both time span strings, round-trips through JSON.
 */
namespace Gallerel.Agent.Azure.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class BlobContainer
    {
        public BlobContainer()
        {
            // Both lists start empty, so a newly constructed container never has a null list.
            ExcludeChildFolders = new List<string>();
            Blobs = new List<BlobResult>();
        }

        public bool Enabled { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string VirtualPath { get; set; }
        public string Description { get; set; }
        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }
        public string Filter { get; set; }
        public bool FilterSizeEnabled { get; set; }
        public long FilterSizeMax { get; set; }
        public long FilterSizeMin { get; set; }
        public bool IncludeChildFolders { get; set; }
        public List<string> ExcludeChildFolders { get; set; }

        /// <summary>
        /// JsonIgnore keeps Blobs from being written or read, so after loading it is the empty list
        /// from the constructor.
        /// </summary>
        [JsonIgnore]
        public List<BlobResult> Blobs { get; set; }
    }
}
