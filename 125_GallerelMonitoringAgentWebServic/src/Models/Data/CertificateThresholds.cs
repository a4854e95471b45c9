/*
 * Holds two settable integer limits; nothing checks their range or order.
 */
namespace Gallerel.MonitoringAgent.WebServices.Models.Data
{
    public class CertificateThresholds
    {
        public int WarningLimit { get; set; }
        public int ErrorLimit { get; set; }
    }
}
