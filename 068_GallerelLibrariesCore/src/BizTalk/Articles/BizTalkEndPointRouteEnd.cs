/*
 * Route end positions; None is zero and so the default value.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles;

public enum BizTalkEndPointRouteEnd
{
  None = 0,
  Start = 1,
  End = 2,
  Orchestration = 3
}
