/*
 * A contract for types that expose a settable name and address.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Interfaces
{
    public interface INameAddress
    {
        string Name { get; set; }


        string Address { get; set; }
    }
}
