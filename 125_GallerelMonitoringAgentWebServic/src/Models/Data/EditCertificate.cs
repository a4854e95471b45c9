/*
 * Adds two HTTPS flags to the inherited warning and error limits.
 */
namespace Gallerel.MonitoringAgent.WebServices.Models.Data
{
    public class EditCertificate : CountThreshold
    {
        public bool HttpsForce { get; set; }

        public bool HttpsAllowInvalid { get; set; }
    }
}
