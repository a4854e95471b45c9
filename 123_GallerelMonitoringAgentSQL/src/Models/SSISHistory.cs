/*
 * Summary of one SSIS package execution: its id, numeric Status, folder, project and package
 * names, times, duration, machine and count, plus lists of messages and per-executable overviews.
 * StatusIcon and StatusName are computed from Status alone on every read, so setting Status
 * changes both at once.
 */
using System;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.SQL.Models.ViewModels;

namespace Gallerel.MonitoringAgent.SQL.Models
{
    public class SSISHistory
    {
        public SSISHistory()
        {
            // Only the message list is created here; SSISOverviewViewModel stays null until it is
            // assigned.
            SSISMessageViewModel = new List<SSISMessageViewModel>();
        }

        public long ExecutionId { get; set; }

        public int Status { get; set; }

        public string StatusIcon
        {
            get
            {
                // Several codes share an icon: 4 (Failed) and 6 (Ended unexpectedly) get the red
                // cross, 7 and 9 the green check, 3 and 8 the ban icon.
                switch (Status)
                {
                    case 4: return "fa-times-hexagon text-danger"; // Failed
                    case 7: return "fa-check text-success"; // Succeeded
                    case 1: return "fa-sync-alt"; // Created
                    case 5: return "fa-hourglass-half"; //Pending
                    case 6: return "fa-times-hexagon text-danger"; // Ended Unexpectedly
                    case 8: return "fa-ban"; // Stopping
                    case 9: return "fa-check text-success"; // Completed
                    case 3: return "fa-ban"; // Canceled
                    // Any code not listed, such as 0 or 2, lands here and shows the hourglass, the
                    // same icon as Pending (5).
                    default:
                        return "fa-hourglass-half"; // Other stuff - like Running
                }
            }
        }

        public string StatusName
        {
            get
            {
                switch (Status)
                {
                    case 4: return "Failed"; // Failed
                    case 7: return "Succeeded"; // Succeeded
                    case 1: return "Created"; // Created
                    case 5: return "Pending"; //Pending
                    case 6: return "Ended unexpectedly"; // Ended Unexpectedly
                    case 8: return "Stopping"; // Stopping
                    case 9: return "Completed"; // Completed
                    case 3: return "Canceled"; // Canceled
                    // Unlisted codes are named Running, matching the hourglass that StatusIcon
                    // gives them; for example, Status 2 yields "Running".
                    default:
                        return "Running"; // Other stuff - like Running
                }
            }
        }

        public string FolderName { get; set; }

        public string ProjectName { get; set; }

        public string PackageName { get; set; }

        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public double Duration { get; set; }
        public string Machine { get; set; }
        public int ExecutedCount { get; set; }

        public List<SSISMessageViewModel> SSISMessageViewModel { get; set; }

        public List<SSISOverviewViewModel> SSISOverviewViewModel { get; set; }
    }
}
