/*
 * Detail page model for one location and its file rows. It carries the location's connection,
 * filter, threshold, size-filter and message settings for display. It holds fields for several
 * location kinds at once: FTP modes and time zone, NFS version and privileged ports, and a DFS
 * share flag. OrderIcon maps the sort order to an icon, as in the plain files view.
 */
using NFSLibrary.NFSClient;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Models.ViewModels
{
    public class SSHFilesDetailsViewModel
    {
        public SSHFilesDetailsViewModel()
        {
            // Files starts as an empty list, so rows can be added without a null check unless the
            // list is later replaced.
            Files = new List<FileRowViewModel>();
        }

        public string Name { get; set; }

        public string CategoryName { get; set; }

        public List<FileRowViewModel> Files { get; set; }

        public PaginationViewModel Pagination { get; set; }

        public FileOrder Sort { get; set; }

        public string TimeEvaluationType { get; set; }

        public string WarningTimeSpan { get; set; }

        public string ErrorTimeSpan { get; set; }

        public string OrderIcon
        {
            get
            {
                // Any value other than ASC shows the descending icon.
                if (Sort == FileOrder.ASC)
                {
                    return "fa-sort-up";
                }

                return "fa-sort-down";
            }
        }

        /// <summary>
        /// The evaluation, filter, mode and message fields have internal setters, so only code in
        /// this assembly can fill them.
        /// </summary>
        public bool CountEvaluationEnabled { get; internal set; }

        public int WarningCount { get; internal set; }
        public int ErrorCount { get; internal set; }

        public string Host { get; set; }
        public int Port { get; set; }

        public string Filter { get; internal set; }
        
        public string ApplicationName { get; internal set; }

        public string Description { get; internal set; }

        public string RootFolder { get; internal set; }
        public bool IncludeChildFolders { get; internal set; }
        public bool FilterExists { get; internal set; }

        public string ConnectionMode { get; internal set; }

        public string EncryptionMode { get; internal set; }

        /// <summary>
        /// The size-filter values are typed as object, so whatever type is assigned reaches the
        /// view as it is.
        /// </summary>
        public object FilterSizeEnabled { get; internal set; }
        public object MinSize { get; internal set; }
        public object MaxSize { get; internal set; }

        public string TimeZone { get; internal set; }

        public bool IsDFSShare { get; internal set; }

        /// <summary>
        /// Uses the NFS client library's version enum directly.
        /// </summary>
        public NFSVersion Version { get; internal set; }

        public bool UsePrivilegedPorts { get; internal set; }

        public string ActionName { get; internal set; }
        public string Title { get; internal set; }

        public bool IsEditMode { get; internal set; }

        public string EvaluationType { get; internal set; }
        public string SuccessMessage { get; internal set; }
        public string WarningMessage { get; internal set; }
        public string ErrorMessage { get; internal set; }
    }
}
