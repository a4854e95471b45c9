/*
 * Host kinds; Unknown is zero, the value of an unset field.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles;

public enum BizTalkHostKind
{
  Unknown = 0,
  InProcess = 1,
  Isolated = 2
}
