/*
 * Pipeline directions; Unknown is zero and therefore the default value.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles;

public enum BizTalkPipelineKind
{
  Unknown = 0,
  Receive = 1,
  Send = 2
}
