using Newtonsoft.Json.Linq;

namespace Gallerel.MonitoringAgent.LogFileParser.Models.ViewModels
{
    /// <summary>
    /// Shared filter and search fields that both the file list and the event detail views show.
    /// </summary>
    public abstract class BaseViewModel : FileDateTimeProperties
    {
        /// <summary>
        /// Number of files found
        /// </summary>
        public int NumberOfUniqueFiles { get; set; }
        
        public string ApplicationName { get; set; }
        public string CategoryName { get; set; }
        public string TimeOption { get; set; }
        public string RootPath { get; set; }
        public string Filter { get; set; }
        /// <summary>
        /// Held as a string, not a bool, so it is shown as given.
        /// </summary>
        public string IncludeChildFolders { get; set; }

        /// <summary>
        /// True if match for SearchDate on file(s)
        /// </summary>
        public bool IsDateMatch { get; set; }

    }
}
