/*
 * Receive port model that adds nothing to what it inherits from BizTalkArtifact.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class BizTalkReceivePort : BizTalkArtifact
{
}
