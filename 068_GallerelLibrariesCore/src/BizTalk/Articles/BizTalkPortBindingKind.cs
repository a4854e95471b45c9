/*
 * Binding kinds with fixed values; casting 2 yields an unnamed value.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles;

public enum BizTalkPortBindingKind
{
  Unknown = 0,
  Physical = 1,
  Direct = 3,
  Dynamic = 4,
  Logical = Physical,
  LogicalDynamic = Dynamic
}
