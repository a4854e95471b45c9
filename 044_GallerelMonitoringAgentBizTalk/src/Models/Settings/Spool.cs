/*
 * Settings for spool monitoring that add an on/off switch to the CountThreshold base.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings
{
    using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;

    public class Spool : CountThreshold
    {
        public Spool()
        {
        }

        public bool Enable { get; set; }
    }
}
