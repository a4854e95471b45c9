/*
 * Carries only an orchestration name as a string.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.BizTalk
{
    public class Orchestration
    {
        public string Name { get; set; }
    }
}
