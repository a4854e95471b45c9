/*
 * Turns a certificate expiry status into display values. The constructor starts Expire with a
 * calendar icon tag. SetIcon then reads ExpireStatus and fills Icon, AlertType and Title with
 * matching icon markup, a CSS alert class and a label, so ExpireStatus has to be set before
 * SetIcon is called.
 */
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class CertificateAlert
    {
        public CertificateAlert()
        {
            // Expire holds only the icon tag and a trailing space until it is set again from
            // inside the assembly.
            Expire = "<i class=\"far fa-fw fa-calendar-alt\"></i> ";
        }
     
        /// <summary>
        /// Internal, so only code in this assembly chooses the status that SetIcon reads.
        /// </summary>
        internal ResourceStatusCode ExpireStatus { get; set; }
        

        public string Expire { get; internal set; }
        public string Title { get; internal set; }
        public string Icon { get; internal set; }
        public string LogText { get; set; }
        public string AlertType { get; internal set; }
        /// <summary>
        /// Any status other than OK, Warning or Error leaves Icon, AlertType and Title as they
        /// were, which is null on a new instance.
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
    }
}
