using Gallerel.Agent.Azure.Models.Settings.RemoteConfiguration;
using Gallerel.Libraries.Azure.Models.Storage;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Settings
{
    /// <summary>
    /// A monitored blob container: which blobs count (path, child folders, name and size filters)
    /// and how old they may get (time spans as "d.hh:mm:ss"; a negative one switches the check off).
    /// </summary>
    public class BlobContainerSettings
    {
        public bool Enabled { get; set; } = true;
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string VirtualPath { get; set; }
        public bool IncludeChildFolders { get; set; }
        public List<ExcludeChildFolder> ExcludeChildFolders { get; set; } = new List<ExcludeChildFolder>();
        public string Filter { get; set; }
        public bool FilterEnabled { get; set; } = true;
        public bool FilterSizeEnabled { get; set; }
        public long FilterSizeMin { get; set; }
        public long FilterSizeMax { get; set; }
        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }
        public TimeEvaluationType TimeEvaluationType { get; set; }

        /// <summary>
        /// The blobs found in the last run.
        /// </summary>
        [JsonIgnore]
        public List<BlobResult> Blobs { get; set; } = new List<BlobResult>();

        internal void Update(BlobContainerSettings other)
        {
            Enabled = other.Enabled;
            DisplayName = other.DisplayName;
            Description = other.Description;
            Name = other.Name;
            VirtualPath = other.VirtualPath;
            IncludeChildFolders = other.IncludeChildFolders;
            ExcludeChildFolders = other.ExcludeChildFolders;
            Filter = other.Filter;
            FilterEnabled = other.FilterEnabled;
            FilterSizeEnabled = other.FilterSizeEnabled;
            FilterSizeMin = other.FilterSizeMin;
            FilterSizeMax = other.FilterSizeMax;
            WarningTimeSpan = other.WarningTimeSpan;
            ErrorTimeSpan = other.ErrorTimeSpan;
            TimeEvaluationType = other.TimeEvaluationType;
        }
    }

    /// <summary>
    /// A child folder of a blob container that is not looked into.
    /// </summary>
    public class ExcludeChildFolder
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A monitored folder of a file share, with the same filters and age thresholds as a blob container.
    /// </summary>
    public class FileShareSettings
    {
        public bool Enabled { get; set; } = true;
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string Folder { get; set; }
        public bool IncludeChildFolders { get; set; }
        public string ExcludeFolderPattern { get; set; }

        /// <summary>
        /// How deep child folders are read; negative for no limit.
        /// </summary>
        public int MaxDepth { get; set; } = -1;
        public string Filter { get; set; }
        public bool FilterEnabled { get; set; } = true;
        public bool FilterSizeEnabled { get; set; }
        public long FilterSizeMin { get; set; }
        public long FilterSizeMax { get; set; }
        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }
        public TimeEvaluationType TimeEvaluationType { get; set; }

        /// <summary>
        /// The files found in the last run; null when the share or folder was not reached.
        /// </summary>
        [JsonIgnore]
        public List<StorageFile> Files { get; set; }

        internal void Update(FileShareSettings other)
        {
            Enabled = other.Enabled;
            DisplayName = other.DisplayName;
            Description = other.Description;
            Name = other.Name;
            Folder = other.Folder;
            IncludeChildFolders = other.IncludeChildFolders;
            ExcludeFolderPattern = other.ExcludeFolderPattern;
            MaxDepth = other.MaxDepth;
            Filter = other.Filter;
            FilterEnabled = other.FilterEnabled;
            FilterSizeEnabled = other.FilterSizeEnabled;
            FilterSizeMin = other.FilterSizeMin;
            FilterSizeMax = other.FilterSizeMax;
            WarningTimeSpan = other.WarningTimeSpan;
            ErrorTimeSpan = other.ErrorTimeSpan;
            TimeEvaluationType = other.TimeEvaluationType;
        }
    }
}
