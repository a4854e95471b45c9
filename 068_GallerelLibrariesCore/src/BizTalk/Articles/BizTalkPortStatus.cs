/*
 * Port states with fixed numbers; Unknown is zero, the default value.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles;

public enum BizTalkPortStatus
{
  Unknown = 0,
  Bound = 1,
  Stopped = 2,
  Started = 3
}
