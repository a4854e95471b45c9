/*
 * Carries an application's name and description as plain strings.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.BizTalk
{
    public class App
    {
        public string Description { get; set; }
        public string Name { get; set; }
    }
}
