/*
 * Holds one SSIS package execution: id, folder, project and package names, timing, machine and run
 * count, plus message and overview view models. It turns the numeric Status into an icon class
 * string and a display name. Both properties switch on the same codes, so a new code must be added
 * to both to keep icon and name in step.
 */
using Gallerel.Agent.Database.ViewModels;

namespace Gallerel.Agent.Database.Models
{
    public class SSISHistory
    {
        public SSISHistory()
        {
            this.SSISMessageViewModel = new List<SSISMessageViewModel>();
        }

        public long ExecutionId { get; set; }

        public int Status { get; set; } 

        public string? FolderName { get; set; }

        public string? ProjectName { get; set; }

        public string? PackageName { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public double Duration { get; set; }

        public string? Machine { get; set; }

        public int ExecutedCount { get; set; }

        public List<SSISMessageViewModel> SSISMessageViewModel { get; set; }

        /// <summary>
        /// The constructor does not set this list, so it stays null until assigned, unlike
        /// SSISMessageViewModel.
        /// </summary>
        public List<SSISOverviewViewModel> SSISOverviewViewModel { get; set; }

        /// <summary>
        /// Codes 4 and 6 share the red failure icon, 7 and 9 the green check, and 3 and 8 the ban
        /// icon; 5 and every unlisted code, such as 2, get the hourglass.
        /// </summary>
        public string StatusIcon
        {
            get
            {
                switch (this.Status)
                {
                    case 4:
                        return "fa-times-circle text-danger";
                    case 7:
                        return "fa-check text-success";
                    case 1:
                        return "fa-sync-alt";
                    case 5:
                        return "fa-hourglass-half";
                    case 6:
                        return "fa-times-circle text-danger";
                    case 8:
                        return "fa-ban";
                    case 9:
                        return "fa-check text-success";
                    case 3:
                        return "fa-ban";
                    default:
                        return "fa-hourglass-half";
                }
            }
        }

        public string StatusName
        {
            get
            {
                switch (this.Status)
                {
                    case 4:
                        return "Failed";
                    case 7:
                        return "Succeeded";
                    case 1:
                        return "Created";
                    case 5:
                        return "Pending";
                    case 6:
                        return "Ended unexpectedly";
                    case 8:
                        return "Stopping";
                    case 9:
                        return "Completed";
                    case 3:
                        return "Canceled";
                    // Any unlisted code reads as "Running", so status 2 shows "Running" with the
                    // hourglass icon.
                    default:
                        return "Running";
                }
            }
        }
    }
}
