/*
 * One row of web job run history. It URL-encodes the output path and maps the status text to a
 * label and an icon class.
 */
using System.Web;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class WebJobHistoryRowViewModel : BaseViewModel
    {
        public string FullPath { get; set; }
        public string FullPathEncoded
        {
            get
            {
                // HttpUtility.UrlEncode turns spaces into '+' and returns null when FullPath is
                // null.
                return HttpUtility.UrlEncode(FullPath);
            }
        }
        public string FormattedDateTime { get; set; }
        public string DateTime { get; set; }
        public string Duration { get; set; }
        public string DurationTitle { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Matching is exact and case-sensitive. The four known statuses keep their own text. Any
        /// other value, including null, is shown as "In Progress" with the hourglass, so an
        /// unrecognised status is never displayed as it stands.
        /// </summary>
        public RunStatus CustomRunStatus
        {
            get
            {
                switch (Status)
                {
                    case "Failed":
                        return new RunStatus(Status, "fa-times-circle text-danger");

                    case "Success":
                        return new RunStatus(Status, "fa-circle-check text-success");

                    case "Cancelled":
                        return new RunStatus(Status, "fa-ban");

                    case "In Progress":
                        return new RunStatus(Status, "fa-hourglass-half");

                    default:
                        return new RunStatus("In Progress", "fa-hourglass-half");
                }
            }
        }

        public string Output_Url { get; internal set; }
        public string DateTimeUTC { get; internal set; }
        public int Index { get; internal set; }
    }
}
