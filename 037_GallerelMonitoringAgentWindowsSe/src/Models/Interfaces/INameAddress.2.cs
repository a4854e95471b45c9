/*
 * Pairs a display name with an address.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Interfaces
{
    public interface INameAddress
    {
        string Name { get; set; }
        string Address { get; set; }
    }
}
