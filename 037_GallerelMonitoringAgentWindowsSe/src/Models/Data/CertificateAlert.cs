using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
    /// <summary>
    /// The expiry alert shown on the certificate details page: the expiry sentence (after a
    /// calendar icon), the status it was judged with, and the icon, CSS class and title SetIcon
    /// derives from that status.
    /// </summary>
    public class CertificateAlert
    {
        public CertificateAlert()
        {
            Expire = "<i class=\"far fa-fw fa-calendar-alt\"></i> ";
        }

        internal ResourceStatusCode ExpireStatus { get; set; }

        public string Expire { get; internal set; }
        public string Title { get; internal set; }
        public string Icon { get; internal set; }
        public string LogText { get; set; }
        public string AlertType { get; internal set; }

        /// <summary>
        /// Call after ExpireStatus is final; other statuses leave Icon, AlertType and Title unset.
        /// </summary>
        public void SetIcon()
        {
            if (ExpireStatus == ResourceStatusCode.OK)
            {
                Icon = "<i class=\"far fa-fw fa-check-circle\"></i>";
                AlertType = "alert-success";
                Title = "OK";
            }
            else if (ExpireStatus == ResourceStatusCode.Warning)
            {
                Icon = "<i class=\"far fa-fw fa-exclamation-triangle\"></i>";
                AlertType = "alert-warning";
                Title = "Warning";
            }
            else if (ExpireStatus == ResourceStatusCode.Error)
            {
                Icon = "<i class=\"far fa-fw fa-times-circle\"></i>";
                AlertType = "alert-danger";
                Title = "Error";
            }
        }

        /// <summary>
        /// The log text for the expiry status against the thresholds (days before expiry).
        /// </summary>
        public string ThresholdEvaluationLogText(int errorTimeSpan, int warningTimeSpan)
        {
            if (ExpireStatus == ResourceStatusCode.Error)
            {
                return $"Certificate expires within the error threshold of {errorTimeSpan} days";
            }

            if (ExpireStatus == ResourceStatusCode.Warning)
            {
                return $"Certificate expires within the warning threshold of {warningTimeSpan} days";
            }

            return $"Certificate is OK (warning {warningTimeSpan} days, error {errorTimeSpan} days before expiry)";
        }
    }
}
