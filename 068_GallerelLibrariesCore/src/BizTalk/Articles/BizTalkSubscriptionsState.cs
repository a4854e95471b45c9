/*
 * Whether subscriptions were read; NotRead is zero, the default value.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles;

public enum BizTalkSubscriptionsState
{
  NotRead = 0,
  Read = 1
}
