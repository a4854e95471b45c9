/*
 * Port directions; Unknown is zero, so an unset value reads Unknown.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles;

public enum BizTalkPortPolarity
{
  Unknown = 0,
  Send = 1,
  Receive = 2,
  Sender = Send,
  Receiver = Receive
}
