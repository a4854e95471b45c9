/*
 * Contract for any model with a readable and writable string name.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Interfaces
{
    public interface IName
    {
        string Name { get; set; }
    }
}
