/*
 * A list of file rows with a sort order; OrderIcon gives the ascending icon only for FileOrder.ASC
 * and the descending icon for every other value.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Models.ViewModels
{
    public class FilesDetailsViewModel
    {
        public List<FileRowViewModel> Files;

        public FileOrder Sort { get; set; }

        public string OrderIcon
        {
            get
            {
                if (Sort == FileOrder.ASC)
                {
                    return "fa-sort-up";
                }

                return "fa-sort-down";
            }
        }

        public string TimeEvaluationType;
    }
}
