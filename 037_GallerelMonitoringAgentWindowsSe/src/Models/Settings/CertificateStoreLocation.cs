/*
 * Store choices are numbered from 1, so the default value 0 matches no member.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    public enum CertificateStoreLocation
    {
        CurrentUser = 1,
        LocalMachine = 2,
        ImpersonateOtherUser = 3
    }
}
