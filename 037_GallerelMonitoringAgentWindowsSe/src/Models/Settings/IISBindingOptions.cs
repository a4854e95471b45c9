namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    /// <summary>
    /// Which findings on an IIS HTTPS binding raise an alert; Enabled turns the binding checks on
    /// (the keys are in Constants, IISBindings*).
    /// </summary>
    public class IISBindingOptions : BasicOptions
    {
        public bool AlertOnMissingBoundCertificate { get; set; }
        public bool AlertOnExpiredBoundCertificate { get; set; }
        public bool AlertOnHostnameMismatch { get; set; }
        public bool AlertOnMissingHttpsBinding { get; set; }
    }
}
