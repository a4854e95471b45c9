/*
 * Timestamped network snapshot taken from a NetworkUsage. Speed is always copied, while upload and
 * download speed depend on the adapter's OperationalStatus.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class NetworkUsageStatistic : NetworkStatistic
{
    public NetworkUsageStatistic(NetworkUsage networkUsage)
    {
        LogDateTime = System.DateTime.UtcNow;
        Speed = networkUsage.Speed;

        // Only set upload and download speed if the network adapter is up, i.e. OperationalStatus is 2.
        if (networkUsage.OperationalStatus == 2)
        {
            UploadSpeed = networkUsage.UploadSpeed;
            DownloadSpeed = networkUsage.DownloadSpeed;
        }
        else
        {
            // NaN rather than 0 marks a missing reading, so an adapter that is down is not
            // recorded as idle. Any arithmetic on these values yields NaN, and every comparison
            // with NaN is false.
            UploadSpeed = double.NaN;
            DownloadSpeed = double.NaN;
        }
    }

    public NetworkUsageStatistic()
    {
    }

    public double Speed { get; set; }
    public double UploadSpeed { get; set; }
    public double DownloadSpeed { get; set; }
}
