/*
 * Three correlation kinds numbered from 1, so the default value 0 has no name.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles;


using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk;

/// <summary>
/// Kind of cross-artifact correlation.
/// </summary>
public enum BizTalkCorrelationKind
{
  SequentialConvoy = 1,
  ParallelConvoy = 2,
  Reply = 3,
  Initializes = 4,
  FollowsReceive = 5
}
