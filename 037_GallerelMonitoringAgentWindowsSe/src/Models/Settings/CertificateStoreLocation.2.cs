/*
 * Where certificates are read from; the values start at 1.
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
