/*
 * Summarizes one SSIS package execution with its folder, project, package, timing, machine and
 * message lists, and maps the integer Status to CSS icon classes and readable names. The static
 * mapping methods are shared with SSISOverviewViewModel, so a change here changes both views.
 */
using Gallerel.MonitoringAgent.Database.Models.ViewModels;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models
{
    public class SSISHistory
    {
        /// <summary>
        /// Only the message list is created here; SSISOverviewViewModel stays null until assigned.
        /// </summary>
        public SSISHistory()
        {
            SSISMessageViewModel = new List<SSISMessageViewModel>();
        }

        public long ExecutionId { get; set; }
        public int Status { get; set; }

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

        public string StatusIcon
        {
            get
            {
                return GetStatus(Status);
            }
        }

        public string StatusName
        {
            get
            {
                return GetStatusName(Status);
            }
        }

        /// <summary>
        /// Several codes share icons: 4 and 6 show danger, 7 and 9 success, 3 and 8 a ban mark, and
        /// 5 matches the hourglass fallback.
        /// </summary>
        internal static string GetStatus(int status)
        {
            switch (status)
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
            }

            // Any code not listed, such as 2, falls through to the hourglass icon.
            return "fa-hourglass-half";
        }

        internal static string GetStatusName(int status)
        {
            switch (status)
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
            }

            // Unlisted codes, including 2, read as Running, matching the hourglass fallback above.
            return "Running";
        }

    }
}
