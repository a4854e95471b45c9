/*
 * Kinds of location an assembly can be found in; each value is a distinct power of two.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public enum AssemblyState
    {
        InGAC = 1,
        InBizTalkInstFolder = 2,
        InBizTalkPipelineComponentFolder = 4
    }
}
