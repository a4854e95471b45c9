/*
 * Adds one settable filter string to any monitoring type that implements this interface.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings.Interfaces
{
    /// <summary>
    /// Implement this to enable filter functionality for this monitoring type.
    /// </summary>
    public interface IFilter
    {
        string Filter { get; set; }

    }
}
