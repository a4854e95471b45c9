/*
 * Orchestration states; Unknown is zero, so unset values read Unknown.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles;

public enum BizTalkOrchestrationStatus
{
  Unknown = 0,
  Unenlisted = 1,
  Enlisted = 2,
  Started = 3
}
