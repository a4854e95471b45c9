namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkReceivePort.
	/// </summary>
	public class BizTalkReceivePort : BizTalkArtifact
	{
	}
}
