/*
 * Names the places an assembly can be located, using distinct powers of two.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	public enum AssemblyFolderLocationType
	{
		InGAC = 1,
		InBizTalkInstFolder = 2,
		InBizTalkPipelineComponentFolder = 4
	}
}
