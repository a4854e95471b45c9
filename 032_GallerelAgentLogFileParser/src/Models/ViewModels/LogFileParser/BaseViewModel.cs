namespace Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser
{
    /// <summary>
    /// Data for the files viewmodel.
    /// </summary>
    public abstract class BaseViewModel : FileDateTimeProperties
    {
        /// <summary>
        /// Number of files in the folder.
        /// </summary>
        public int NumberOfUniqueFiles { get; set; }

        /// <summary>
        /// ApplicationName.
        /// </summary>
        public string ApplicationName { get; set; }
        /// <summary>
        /// These fields are plain strings for the templates; IncludeChildFolders is text here, not
        /// the bool of LogFileBase.IncludeChildFolder.
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// User selected Time Option.
        /// </summary>
        public string TimeOption { get; set; }

        /// <summary>
        /// Root Path.
        /// </summary>
        public string RootPath { get; set; }

        /// <summary>
        /// Filtered.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Is Child folders included in the scan.
        /// </summary>
        public string IncludeChildFolders { get; set; }

        /// <summary>
        /// Boolean (True) for presence (Matches) response for start match in File for the specified Timeoption.
        /// </summary>
        public bool IsDateMatch { get; set; }
    }
}
