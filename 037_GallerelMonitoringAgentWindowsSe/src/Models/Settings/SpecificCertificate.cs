/*
 * Adds issued-to and issued-by names to the certificate thresholds.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class SpecificCertificate : CertificateThreshold
{
    public string IssuedTo { get; set; }
    public string IssuedBy { get; set; }
}
