/*
 * Exposes a single settable filter string.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings.Interfaces
{
    public interface IFilter
    {
        string Filter { get; set; }
    }
}
