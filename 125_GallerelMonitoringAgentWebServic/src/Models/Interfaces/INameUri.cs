/*
 * Pairs a name with a URI. INameUri_Comparer compares both parts without regard to case.
 */
namespace Gallerel.MonitoringAgent.WebServices.Models.Interfaces
{
    public interface INameUri
    {
        string Name { get; set; }
        string Uri { get; set; }
    }
}
